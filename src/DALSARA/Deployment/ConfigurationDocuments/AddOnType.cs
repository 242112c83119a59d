/*
 * The kinds of add-on an entry can name: an executable, a library, or unknown.
 */
namespace DALSARA.Deployment.ConfigurationDocuments
{
    public enum AddOnType
    {
        UNKNOWN,
        EXE,
        DLL
    }
}
