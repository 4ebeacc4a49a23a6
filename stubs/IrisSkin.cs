// Stand-in for Sunisoft.IrisSkin, a skin renderer that is not served here: it keeps its settings and draws nothing.
namespace Sunisoft.IrisSkin
{
    public class SkinEngine : System.IDisposable
    {
        public string SkinFile { get; set; }

        public bool SkinDialogs { get; set; }

        public void Dispose() { }
    }
}
