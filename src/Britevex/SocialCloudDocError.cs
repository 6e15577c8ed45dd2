/*
 * Result codes of a cloud save or load (GPGS saved games or the iCloud document). None is
 * success; Normal is a failure with no more detail. From maps an iCloud document error onto these
 * codes.
 */
namespace Britevex
{
    public class SocialCloudDocError
    {
        public enum T
        {
            None,
            Normal,
            DocumentNotFound,
            NetworkDisconnect,
        }

        public static T From(JCloudDocumentError error)
        {
            switch (error)
            {
                case JCloudDocumentError.DocumentNotFound:
                    return T.DocumentNotFound;
                case JCloudDocumentError.CloudUnavailable:
                case JCloudDocumentError.DownloadTimeout:
                    return T.NetworkDisconnect;
                default:
                    return T.Normal;
            }
        }
    }
}
