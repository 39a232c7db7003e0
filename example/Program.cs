// Example: a control panel lamp that follows coil 0 of a Modbus TCP slave.
// Usage: mono ModbusLamp.exe ADDRESS PORT. A click on the lamp writes the opposite state.
using System;
using System.Drawing;
using System.Windows.Forms;
using SharpExModule;
using SharpExModule.YFControl;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string address = args[0];
        int port = int.Parse(args[1]);
        var master = new Ex_ModbusMasterTCP();
        var light = new Light { Text = "Coil 0", Location = new Point(20, 20) };
        var form = new Form { Text = address + ":" + port, ClientSize = new Size(240, 120) };
        form.Controls.Add(light);

        Action readCoil = () =>
        {
            var coil = new bool[1];
            if (master.ConnSlaveSync(address, port) == Ex_ModbusMasterTCP.ConnStatus.Success && master.Read0x01(1, 0, ref coil))
            {
                light.SwitchStatus = coil[0];
                form.Text = address + ":" + port;
            }
            else
            {
                form.Text = master.errorStatusMessage;
            }
        };
        light.Click += (s, e) =>
        {
            master.Write0x05(1, 0, !light.SwitchStatus);
            readCoil();
        };
        var timer = new Timer { Interval = 500 };
        timer.Tick += (s, e) => readCoil();
        timer.Start();

        Application.Run(form);
        master.CloseSlave();
    }
}
