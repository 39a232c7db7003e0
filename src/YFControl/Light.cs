/*
 * Draws an indicator lamp as a Windows Forms control: a colored ring and disc above a caption
 * whose characters are laid out one by one with adjustable spacing. Each setter that changes
 * appearance calls the private Refresh, which resizes the control to fit lamp and caption, renders
 * into an off-screen bitmap, draws it straight onto the control and keeps a copy in _Image for the
 * Paint handler. Blinking runs in background loops chained through _FlickerTask. Each loop flips
 * _SwitchStatus and passes Refresh to the UI thread with Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace SharpExModule.YFControl
{
    /// <summary>
    /// 灯
    /// </summary>
    [ToolboxBitmap(typeof(Light), "SharpExModule.Rs_Common.Light.png")]
    public class Light : UserControl
    {
        private string _Text;
        private bool _SwitchStatus;
        private Color _OnColor;
        private Color _OffColor;
        private bool _IsFlicker;
        private ushort _FlickerInterval;
        private ushort _LightSize;
        /// <summary>
        /// Last rendered frame, owned by this control; Refresh disposes the previous one before
        /// replacing it, and Light_Paint only reads it.
        /// </summary>
        private Bitmap _Image;
        private short _FontSpacing;
        /// <summary>
        /// Tail of the chain of blink loops; each checkFlicker call appends to it.
        /// </summary>
        private System.Threading.Tasks.Task _FlickerTask;
        private IContainer components;

        [Category("指示灯")]
        [Browsable(true)]
        public override string Text
        {
            // The caption comes from _Text rather than the base Text, so this field is what
            // Refresh draws.
            get { return _Text; }
            set
            {
                _Text = value;
                Refresh();
            }
        }
        /// <summary>
        /// 开关状态
        /// </summary>
        [Description("开关状态")]
        [Category("指示灯")]
        public bool SwitchStatus
        {
            get { return _SwitchStatus; }
            set
            {
                _SwitchStatus = value;
                Refresh();
            }
        }
        /// <summary>
        /// 打开状态颜色
        /// </summary>
        [Description("打开状态颜色")]
        [Category("指示灯")]
        public Color OnColor
        {
            get { return _OnColor; }
            set
            {
                _OnColor = value;
                Refresh();
            }
        }
        /// <summary>
        /// 关闭状态颜色
        /// </summary>
        [Category("指示灯")]
        [Description("关闭状态颜色")]
        public Color OffColor
        {
            get { return _OffColor; }
            set
            {
                _OffColor = value;
                Refresh();
            }
        }
        /// <summary>
        /// 是否开启闪烁
        /// </summary>
        [Category("指示灯")]
        [Description("是否开启闪烁")]
        public bool IsFlicker
        {
            get { return _IsFlicker; }
            set
            {
                _IsFlicker = value;
                // Each set, true or false, queues a loop. Setting false while idle still runs one
                // pass, which forces the lamp off and redraws it.
                checkFlicker();
            }
        }
        /// <summary>
        /// 闪烁间隔 单位/毫秒
        /// </summary>
        [Category("指示灯")]
        [Description("闪烁间隔 单位/毫秒")]
        public ushort FlickerInterval
        {
            get { return _FlickerInterval; }
            // Values below 50 become 50. No redraw is needed; the new interval applies from the
            // loop's next sleep.
            set { _FlickerInterval = value < 50 ? (ushort)50 : value; }
        }
        /// <summary>
        /// 指示灯大小
        /// </summary>
        [Category("指示灯")]
        [Description("指示灯大小")]
        public ushort LightSize
        {
            get { return _LightSize; }
            set
            {
                // Clamped to at least 20 so the inner disc, drawn LightSize - 6 wide, keeps a
                // positive size: 10 becomes 20, giving a 14-pixel disc.
                _LightSize = value < 20 ? (ushort)20 : value;
                Refresh();
            }
        }

        /// <summary>
        /// 字符间距, 设置负数会向内靠拢
        /// </summary>
        [Category("指示灯")]
        [Description("字符间距, 设置负数会向内靠拢")]
        public short FontSpacing
        {
            get { return _FontSpacing; }
            set
            {
                _FontSpacing = value;
                Refresh();
            }
        }

        public Light()
        {
            // Runs first so the Paint handler is wired. The fields are then set directly, skipping
            // the setters and their redraws, and one Refresh at the end draws the default lamp.
            InitializeComponent();
            _Text = "信号";
            _OnColor = Color.LimeGreen;
            _OffColor = Color.FromArgb(192, 192, 192);
            _FlickerInterval = 500;
            _LightSize = 50;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            Refresh();
        }
        /// <summary>
        /// Private method with the same name as Control.Refresh, so calls inside this class come
        /// here. Nothing is measured or drawn while the control is hidden, and any exception while
        /// drawing is caught and ignored.
        /// </summary>
        void Refresh()
        {
            try
            {
                if (Visible)
                {
                    // Width follows the lamp only; a caption wider than the lamp gets no extra
                    // room, and TextX below is clamped to 0 instead.
                    Width = _LightSize + 3;
                    Graphics g = CreateGraphics();
                    int TextWidth = 0;//文本总宽度
                    int TextHeight = 0;//文本总高度
                    if (!string.IsNullOrEmpty(_Text))
                    {
                        for (int i = 0; i < _Text.Length; i++)
                        {
                            //进行字宽度高度匹配
                            SizeF TextTemp = g.MeasureString(_Text[i].ToString(), Font);
                            if (TextTemp.Height > TextHeight)
                                TextHeight = (int)TextTemp.Height;
                            // Spacing is added after every character, including the last, and
                            // widths are truncated to int: two 12.6-pixel characters with spacing
                            // 2 give 12+2+12+2 = 28.
                            TextWidth += (int)TextTemp.Width + _FontSpacing;
                        }
                    }
                    g.Dispose();
                    Height = _LightSize + 3 + TextHeight;
                    Bitmap bit = new Bitmap(Width, Height);
                    g = Graphics.FromImage(bit);
                    g.Clear(BackColor);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.SmoothingMode = SmoothingMode.HighQuality; //高质量  
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic; //高质量  
                    Pen p = new Pen(_SwitchStatus ? _OnColor : _OffColor, 2f);
                    SolidBrush s = new SolidBrush(_SwitchStatus ? _OnColor : _OffColor);
                    // The ring is stroked at offset 1 with a 2-pixel pen and the disc is inset to
                    // 4, leaving a thin gap between them; the +3 in Width and Height leaves room
                    // for the pen.
                    g.DrawEllipse(p, new RectangleF(1, 1, _LightSize, _LightSize));
                    g.FillEllipse(s, new RectangleF(4, 4, _LightSize - 6, _LightSize - 6));

                    // The caption starts right below the control area reserved for the lamp, so
                    // the height above holds all of it.
                    int TextY = _LightSize + 3;
                    // Centers the caption: with Width 53 and TextWidth 28, TextX = (53 - 28) / 2 =
                    // 12.
                    int TextX = (Width - TextWidth) / 2;
                    TextX = TextX < 0 ? 0 : TextX;
                    SolidBrush brushText = new SolidBrush(Color.Black);
                    if (!string.IsNullOrEmpty(_Text))
                    {
                        for (int i = 0; i < _Text.Length; i++)
                        {
                            // Measured again per character so each one advances by the same amount
                            // that went into TextWidth.
                            SizeF TextTemp = g.MeasureString(_Text[i].ToString(), Font);
                            g.DrawString(_Text[i].ToString(), Font, brushText, TextX, TextY);
                            TextX += (int)TextTemp.Width + _FontSpacing;
                        }
                    }

                    // A copy is kept so that Paint can redraw the last image without measuring
                    // again; the local bitmap, the previous copy, the pens and brushes are disposed.
                    if (_Image != null)
                        _Image.Dispose();
                    _Image = (Bitmap)bit.Clone();
                    p.Dispose();
                    s.Dispose();
                    brushText.Dispose();
                    g.Dispose();
                    g = CreateGraphics();
                    g.Clear(BackColor);
                    g.DrawImage(bit, 0, 0);
                    g.Dispose();
                    bit.Dispose();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Repaints only from the cached _Image, so a Paint before the first visible Refresh draws
        /// nothing here.
        /// </summary>
        void Light_Paint(object sender, PaintEventArgs e)
        {
            if (Visible)
            {
                if (_Image != null)
                {
                    Graphics g = e.Graphics;
                    g.Clear(BackColor);
                    g.DrawImage(_Image, 0, 0);
                }
            }
        }
        void checkFlicker()
        {
            // Each call queues a background loop that runs only while _IsFlicker is true; setting
            // it to false ends the loop after its current sleep. A loop starts only when the one
            // before it has ended, so two never toggle the lamp together.
            _FlickerTask = _FlickerTask == null ? System.Threading.Tasks.Task.Factory.StartNew(LoopTask) : _FlickerTask.ContinueWith(t => LoopTask());
        }
        /// <summary>
        /// Disposes the components container only when called with disposing true, then lets the
        /// base control release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires Light_Paint to Paint; the 50 by 50 size set here is replaced by the size Refresh
        /// computes.
        /// </summary>
        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Light
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "Light";
            this.Size = new System.Drawing.Size(50, 50);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Light_Paint);
            this.ResumeLayout(false);

        }


        void LoopTask()
        {
            while (_IsFlicker)
            {
                _SwitchStatus = !_SwitchStatus;
                // Invoke blocks this worker until Refresh has run on the UI thread, because
                // Refresh resizes and draws on the control.
                this.Invoke(new EventHandler(LoopTask_refresh));
                // With the default 500 ms the lamp changes state every half second, one full
                // on-off cycle per second.
                System.Threading.Thread.Sleep(_FlickerInterval);
            }
            // When blinking stops, the lamp always ends in the off state, whatever state it was in
            // before; it is redrawn on the UI thread, as in the loop.
            _SwitchStatus = false;
            this.Invoke(new EventHandler(LoopTask_refresh));
        }
        /// <summary>
        /// Gives Refresh the EventHandler signature that Invoke is called with.
        /// </summary>
        void LoopTask_refresh(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
