// Stand-in for the code's hidden string table (called by Ex_ModbusMasterTCP_V1). The hidden
// strings are not decoded: every lookup returns an empty string.
namespace StringResources
{
    internal static class Lookup
    {
        internal static string wgHrXhKttG(int index)
        {
            return "";
        }
    }
}
