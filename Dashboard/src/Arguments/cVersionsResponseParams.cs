namespace Dashboard.Arguments
{
    // The cloud gateway's versions document (JSON): the newest maintenance pack's major version,
    // its SP number, its download URL and a signed URL that fetches it.
    public class cVersionsResponseParams
    {
        public string major;
        public string MP;
        public string URL;
        public string signedURL;
    }
}
