/*
 * Converts contact pictures between PNG files in an Image folder beside the program and PNG
 * data-URI Base64 strings, resizing in both directions through ResizeImage. Both public methods
 * report any failure as null or false instead of throwing. Failures include a bad file, bad Base64
 * or an unusable size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PhonebookServer.Utils
{
    public class ImageUtils
    {
        private const string BASE64_TOKEN = "base64,";
        private const string BASE64_PREFIX = "data:image/png;base64,";

        private string _imgPath = AppDomain.CurrentDomain.BaseDirectory + "/Image";

        public ImageUtils()
        {
            // Creating the folder up front lets Base64String2Image save into it without checking
            // first.
            if (!Directory.Exists(_imgPath)) Directory.CreateDirectory(_imgPath);
        }

        /// <summary>
        /// 将联系人图片转换成Base64字符串编码
        /// </summary>
        /// <param name="filename">图片名称</param>
        /// <param name="imgSize">转换后图片尺寸</param>
        /// <returns>将联系人图片转换成Base64字符串编码</returns>
        public string Image2Base64String(string filename, Size imgSize)
        {
            if (filename == null || filename.Trim().Length == 0) return null;

            string imgFilePath = Path.Combine(_imgPath, filename);
            if (!File.Exists(imgFilePath)) return null;

            try
            {
                // Disposing the source bitmap releases the lock that GDI+ holds on the image file
                // while the bitmap is open.
                using (Bitmap source = new Bitmap(imgFilePath))
                using (Bitmap bitmap = ResizeImage(source, imgSize))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bitmap.Save(ms, ImageFormat.Png);
                        byte[] imageBytes = ms.ToArray();
                        ms.Close();
                        bitmap.Dispose();
                        return BASE64_PREFIX + Convert.ToBase64String(imageBytes);
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// 将Base64字符串编码转换成图片
        /// </summary>
        /// <param name="base64Img">图片Base64字符串</param>
        /// <param name="saveName">图片保存名称</param>
        /// <param name="size">图片转换后的尺寸</param>
        /// <returns></returns>
        public bool Base64String2Image(string base64Img, string saveName, Size size)
        {
            if (base64Img == null || base64Img.Trim().Length == 0) return false;

            // Everything up to and including "base64," is dropped, so both a full data URI and a
            // bare Base64 string are accepted, whatever image type the prefix names.
            int index = base64Img.IndexOf(BASE64_TOKEN);
            if(index != -1)
            {
                base64Img = base64Img.Substring(index + BASE64_TOKEN.Length);
            }

            try
            {
                byte[] imgBytes = Convert.FromBase64String(base64Img);

                using(MemoryStream ms = new MemoryStream(imgBytes))
                {
                    // GDI+ needs the stream to stay open for the whole life of a Bitmap built from
                    // it, which is why the bitmaps sit inside the MemoryStream block.
                    using(Bitmap source = new Bitmap(ms))
                    using(Bitmap bitmap = ResizeImage(source, size))
                    {
                        string imgPath = Path.Combine(_imgPath, saveName);
                        // The file is written as PNG whatever extension saveName carries, and its
                        // path is relative to the Image folder.
                        bitmap.Save(imgPath, ImageFormat.Png);
                        ms.Close();
                        bitmap.Dispose();
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// 重新调整图片大小
        /// </summary>
        /// <param name="imgToResize"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private Bitmap ResizeImage(Bitmap imgToResize, Size size)
        {
            // Stretches the image to exactly this size without keeping its aspect ratio, so a
            // 200×100 picture asked for at 96×96 is squashed. A zero or negative width or height
            // makes this constructor throw. The caller owns and disposes the returned bitmap.
            Bitmap bitmap = new Bitmap(size.Width, size.Height);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(imgToResize, 0, 0, size.Width, size.Height);
            }

            return bitmap;
        }
    }
}
