// Stand-in for the MimeMapping package: hands on to the served MimeTypesMap package (HeyRed.Mime).
namespace MimeMapping
{
    public static class MimeUtility
    {
        /// <summary>The MIME type for the file name's extension; application/octet-stream when unknown.</summary>
        public static string GetMimeMapping(string fileName) => HeyRed.Mime.MimeTypesMap.GetMimeType(fileName);
    }
}
