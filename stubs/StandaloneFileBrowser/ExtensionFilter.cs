// Stand-in for StandaloneFileBrowser's ExtensionFilter (SFB), written from the calls the project makes.
namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}
