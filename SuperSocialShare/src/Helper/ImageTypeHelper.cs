/*
 * Recognises an image format from the leading bytes of its data and gives the MIME type for that
 * format; HttpWebRequester uses the format to name uploaded files.
 */
using System;

namespace SuperSocialShare.Helper
{
    internal class ImageTypeHelper
    {
        internal static ImageType GetImageType(Byte[] bytes)
        {
            // Data under four bytes throws before any check runs, since the GIF and PNG checks
            // read index 3.
            if (bytes.Length < 4) throw new Exception("The data of image is too short");

            //jpeg
            if (bytes[0] == 0xff && bytes[1] == 0xd8 && bytes[2] == 0xff) return ImageType.JPEG;
            //gif
            if (bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x38) return ImageType.GIF;
            //png
            if (bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47) return ImageType.PNG;
            //bmp
            if (bytes[0] == 0x42 && bytes[1] == 0x4D) return ImageType.BMP;

            // The checks run in order and the first match wins; data matching none of them is
            // Unkown.
            return ImageType.Unkown;
        }
        internal static string GetContentType(ImageType type)
        {
            switch (type)
            {
                case ImageType.BMP:
                    return "image/bmp";
                case ImageType.GIF:
                    return "image/gif";
                case ImageType.JPEG:
                    return "image/jpeg";
                case ImageType.PNG:
                    return "image/png";
                default:
                    break;
            }
            // Unkown and any other value give "image/unkown".
            return "image/unkown";
        }
    }
}
