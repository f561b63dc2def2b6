/*
 * Serves contact-image requests that arrive as XML in the POST body. The constructor reads the
 * body, removes a leading UTF-8 byte order mark and has XmlUtils parse it into an ImageRequest,
 * which it keeps in a field. A missing body, or one that parses to no request, raises
 * HttpRequestException with code 400. The caller then runs SearchImage or UploadImage. Each builds
 * a file name of the form contact_type_size.png, turns away names that contain a directory part,
 * and passes the name and the parsed size to ImageUtils. Both end in DoResponse, which writes an
 * XML result on the same HTTP response as chunked output.
 */
using PhonebookServer.HttpServer.Server;
using PhonebookServer.Utils;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Drawing;

namespace PhonebookServer.HttpServer
{
    /// <summary>
    /// Holds the fields that XmlUtils.ParseImageRequest reads from the posted XML. Contact, Type
    /// and Size together form the image file name, and Context carries the Base64 payload of an
    /// upload.
    /// </summary>
    public class ImageRequest
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        /// 图片类型
        /// </summary>
        public ImageType Type { get; set; }
        
        /// <summary>
        /// 图片尺寸
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// BASE64编码的图片
        /// </summary>
        public string Context { get; set; }

        /// <summary>
        /// 电话型号，如DECT3
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// 电话型号2，如GXP1610
        /// </summary>
        public string Model { get; set; }


        public string Time { get; set; }
    }
    public class ImageHandler
    {
        public const string SEARCH = "searchImage.action";
        public const string UPLOAD = "uploadImage.action";

        HttpRequest _request = null;

        XmlUtils _xmlUtils = null;

        ImageUtils _imgUtils = null;

        /// <summary>
        /// Set once by ParseRequest during construction. The processors read it without a null
        /// check, which is sound because the constructor throws rather than leave it null.
        /// </summary>
        ImageRequest _imgRequest = null;

        /// <summary>
        /// UTF-8 BOM bytes
        /// </summary>
        byte[] bomBytes = new byte[] { 0xEF, 0xBB, 0xBF };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="request">Http Request</param>
        public ImageHandler(HttpRequest request)
        {
            _request = request;
            
            _xmlUtils = new XmlUtils();

            _imgUtils = new ImageUtils();

            // Parsing runs eagerly, so a malformed body makes construction throw and leaves no
            // instance on which SearchImage or UploadImage could be called.
            ParseRequest();
        }


        #region Process Request

        /// <summary>
        /// Parse the HTTP request parameters.
        /// </summary>
        void ParseRequest()
        {
            // PostData may be null. The null-conditional then leaves postData null, and the check
            // below turns that into a 400.
            byte[] postData = _request.PostData?.ToArray();
            postData = HandleBomBytes(postData);
            if (postData == null)
                throw new HttpRequestException("400", "Invalid post data");

            string xmlData = Encoding.UTF8.GetString(postData);

            _imgRequest = _xmlUtils.ParseImageRequest(xmlData);
            if (_imgRequest == null)
                throw new HttpRequestException("400", "Invalid image request");
        }

        private byte[] HandleBomBytes(byte[] srcBytes)
        {
            // Fewer than three bytes cannot hold the mark, so they come back unchanged. Null also
            // passes through, for ParseRequest to reject.
            if (srcBytes == null || srcBytes.Length < 3)
                return srcBytes;

            if (srcBytes[0] == bomBytes[0] && srcBytes[1] == bomBytes[1] && srcBytes[2] == bomBytes[2])
            {
                // Example: a 10-byte body that starts with the mark yields a 7-byte copy of bytes
                // 3 to 9. Without this step, Encoding.UTF8.GetString would keep the mark as a
                // U+FEFF character at the front of the XML string.
                byte[] desBytes = new byte[srcBytes.Length - 3];
                Buffer.BlockCopy(srcBytes, 3, desBytes, 0, srcBytes.Length - 3);
                return desBytes;
            }
            else
                return srcBytes;
        }

        #endregion

        #region Processors

        /// <summary>
        /// Search Image
        /// </summary>
        public void SearchImage()
        {
            // Example: Contact 1001 and Size 60x60 give 1001_, then the enum member name, then
            // _60x60.png. A null Contact or Size adds nothing between the underscores.
            string imgName = _imgRequest.Contact + "_" + _imgRequest.Type.ToString() + "_" + _imgRequest.Size + ".png";
            // The size is parsed before the name check runs, so a non-numeric Size throws even for
            // a name that would be rejected.
            Size imgSize = ParseImageSize(_imgRequest.Size);
            // A contact value that holds path separators or invalid characters ends in a false
            // result, without touching the file system.
            if (!IsPlainFileName(imgName))
            {
                DoResponse(false, null);
                return;
            }
            string base64Img = _imgUtils.Image2Base64String(imgName, imgSize);

            // A null string from ImageUtils is reported as failure with no body. Otherwise the
            // Base64 text goes into the response body.
            bool result = base64Img != null;
            DoResponse(result, base64Img);
        }

        /// <summary>
        /// Upload Image to local directory.
        /// </summary>
        public void UploadImage()
        {
            string imgName = _imgRequest.Contact + "_" + _imgRequest.Type.ToString() + "_" + _imgRequest.Size + ".png";
            Size imgSize = ParseImageSize(_imgRequest.Size);
            if (!IsPlainFileName(imgName))
            {
                DoResponse(false, null);
                return;
            }

            // The success flag from Base64String2Image becomes the result. An upload reply never
            // carries image data.
            DoResponse(_imgUtils.Base64String2Image(_imgRequest.Context, imgName, imgSize), null);
        }

        /// <summary>
        /// Checks that the name is a single file name without any directory part.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsPlainFileName(string name)
        {
            // Three checks must all pass: the name is non-empty, it has no character the platform
            // forbids in file names, and Path.GetFileName returns it unchanged. The last check
            // fails for any name with a directory part.
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && Path.GetFileName(name) == name;
        }

        /// <summary>
        /// Parse Image Size
        /// </summary>
        /// <param name="imgSize"></param>
        /// <returns></returns>
        private Size ParseImageSize(string imgSize)
        {
            // Defaults to 50x50 when the size is null or does not split on 'x' into exactly two
            // non-empty parts. Example: "120x80" gives 120 by 80, while "120" or "1x2x3" fall back
            // to 50x50. Parts that are not integers make int.Parse throw FormatException.
            int width = 50; int height = 50;
            string[] strSize = imgSize?.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
            if (strSize != null && strSize.Length == 2)
            {
                width = int.Parse(strSize[0]);
                height = int.Parse(strSize[1]);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Custom Response
        /// </summary>
        /// <param name="result"></param>
        /// <param name="base64Img"></param>
        void DoResponse(bool result, string base64Img)
        {
            // Chunked output starts before the writer opens, so the body length does not need to
            // be known in advance.
            _request.Response.BeginChunkedOutput();
            // Disposing the StreamWriter also disposes the response content stream. Each processor
            // path therefore calls DoResponse exactly once.
            using (StreamWriter writer = new StreamWriter(_request.Response.ResponseContent))
            {
                XmlDocument xmlDoc = _xmlUtils.CreateImageResponse(result, base64Img);
                using (MemoryStream stream = new MemoryStream())
                {
                    // The document is saved into a memory buffer and decoded as UTF-8, then
                    // written as text followed by a line break.
                    xmlDoc.Save(stream);
                    writer.WriteLine(Encoding.UTF8.GetString(stream.ToArray()));
                    writer.Flush();
                }
            }
        } 

        #endregion
    }
}
