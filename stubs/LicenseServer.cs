// Stand-in for the licence server: it always refuses.
namespace Licensing
{
    public static class LicenseServer
    {
        public static bool Check(string key, string bundle)
        {
            return false;
        }
    }
}
