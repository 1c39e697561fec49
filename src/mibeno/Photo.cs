/*
 * Wraps the path of one image file and works on that file. It checks that the file is usable (not
 * blocked by Options, present on disk, and more than 250 pixels each way), splits the path into
 * folder, name and extension, makes resized display copies, renames the file, turns it a quarter
 * turn in place, and judges whether its name looks machine-made. The static lastTempIndex and
 * lastTempFile are shared by every Photo: display copies alternate between two temp names, and
 * each new copy deletes the one before it. Most methods that touch the disk catch and drop their
 * exceptions.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging; 

namespace mibeno
{
    class Photo
    {
        private string path;
        /// <summary>
        /// The check is strictly greater than, so a 250×400 image fails it and a 251×251 image
        /// passes.
        /// </summary>
        private const int minSize = 250;
        /// <summary>
        /// Holds only 1 or 2, which gives the temp display file two names to alternate between.
        /// </summary>
        private static int lastTempIndex = 1;
        private static string lastTempFile = null;

        public Photo(string path)
        {
            this.path = path;
        }

        public bool isValid()
        {
            // The blocked-path check runs before any file access, so a blocked file is never
            // opened.
            if (Options.isBlockedPath(path))
                return false;

            if (File.Exists(path))
            {
                // getSize returns 0×0 for a file it cannot load, so an unreadable image fails the
                // size test.
                Rectangle size = getSize();
                if (size.Height > minSize && size.Width > minSize)
                    return true;
            }
            return false;
        }

        public string getPath()
        {
            return path;
        }

        public string getFolder()
        {
            // Keeps the trailing separator: "/pics/a.jpg" gives "/pics/". A path with no separator
            // gives "", because -1 + 1 is 0.
            int slash = path.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            return path.Substring(0, slash);
        }

        public string getFilename()
        {
            // The name lies between the last separator and the last dot, so the path needs a dot
            // in its file name. For "/pics/IMG_0042.jpg", start is 6 and end is 14, which gives
            // "IMG_0042".
            int start = path.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            int end = path.LastIndexOf(".");
            return path.Substring(start, end - start);
        }

        public string getExt()
        {
            int start = path.LastIndexOf(".");
            // The result keeps the dot, for example ".jpg", which the callers append directly.
            string ext = path.Substring(start);
            
            return ext;
        }        

        public Rectangle scaleImage(float maxWidth, float maxHeight)
        {
            Bitmap source = new Bitmap(path);
            // Passing scaleUp as true means a small image is enlarged to fill the box.
            Rectangle r = scaleImage(source, maxWidth, maxHeight, true);
            source.Dispose();
            return r;
        }

        public String createBrowserImage(Rectangle browserImageSize)
        {
            Bitmap source = new Bitmap(path);

            int sourceWidth = source.Width;
            int sourceHeight = source.Height;

            float newRatio = 0;                            
            float widthRatio, heightRatio;  

            widthRatio = (float)browserImageSize.Width / (float)sourceWidth;
            heightRatio = (float)browserImageSize.Height / (float)sourceHeight;

            // Taking the smaller ratio fits the whole picture inside the box and keeps its aspect.
            // For example, 1000×2000 into 800×600 gives ratios of 0.8 and 0.3, so the result is
            // 300×600. A ratio above 1 enlarges the image.
            if (heightRatio < widthRatio)
            {
                newRatio = heightRatio;
            }
            else
            {
                newRatio = widthRatio;
            }
            // At least one pixel each way, as a very long and narrow picture may round to none.
            int newWidth = Math.Max(1, (int)(sourceWidth * newRatio));
            int newHeight = Math.Max(1, (int)(sourceHeight * newRatio));
            
            Bitmap dest = new Bitmap(newWidth, newHeight);
            Graphics graphics = Graphics.FromImage(dest);            
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;  
                        
            graphics.DrawImage(source, 0, 0, newWidth, newHeight);  
            graphics.Dispose();            

            // Builds the temp path from appPath and the current index, for example appPath +
            // "/temp1.jpg", keeping the source extension.
            string newPath = Options.appPath + Path.DirectorySeparatorChar + "temp" + lastTempIndex + getExt();
            
            //try 5 times to save the file            
            bool saved = false;
            for (int i = 0; i != 5; i++)
            {
                try
                {
                    // The copy is saved in the source's own format. A save that throws is retried
                    // after 10 ms, up to five attempts in all.
                    dest.Save(newPath, source.RawFormat);
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }
                saved = true;
                break;
            }
            dest.Dispose();
            source.Dispose();
            if (!saved)
            {
                // If all five attempts fail, the original path is returned so the caller still has
                // an image to show, and the index is not toggled.
                return path;
            }
            
            // The index is toggled only after a successful save, so the next copy goes to the
            // other name.
            if (lastTempIndex == 1)
                lastTempIndex = 2;
            else
                lastTempIndex = 1;

            try
            {
                // The previous copy always carries the other index, so the file just written is
                // not the one deleted. A failed delete is ignored.
                if (lastTempFile != null)
                {
                    File.Delete(lastTempFile);
                }
            }
            catch (Exception)
            {
            }

            lastTempFile = newPath;

            return newPath;
        }
        /// <summary>
        /// Treats a name as machine-made when, after its leading letters, it holds only digits, at
        /// most one underscore, and at most one matched pair of brackets, with any other character
        /// allowed only in the last place. It must also have at least two digits and no spaces. For
        /// example, "IMG_0042" returns true, "Beach" returns false because it has no digits, and
        /// "IMG_00a42" returns false because the 'a' is not the last character.
        /// </summary>
        public bool isUnamed()
        {
            string filename = getFilename();
            if (filename.Contains(" "))
                return false;
            
            char[] chars = filename.ToCharArray();
            
            bool endSegment = false;
            int underscoreCount = 0;            
            int leftBracketCount = 0;
            int rightBracketCount = 0;
            int numberCount = 0;

            for (int i = 0; i != chars.Length; i++)
            {
                char c = chars[i];
                // Once the first non-letter is seen, endSegment stays true, so any letters after
                // it fall into the final branch.
                if (!Char.IsLetter(c))
                    endSegment = true;
                
                if (endSegment)
                {
                    if (c == '_')
                    {
                        underscoreCount++;
                    }
                    else if (c == '(')
                    {
                        leftBracketCount++;
                    }
                    else if (c == ')')
                    {
                        rightBracketCount++;
                    }
                    else if (Char.IsNumber(c))
                    {
                        numberCount++;
                    }
                    else if (i != filename.Length -1)
                    {//any other character is only allowed as the last one
                        return false;
                    }
                }
            }
            if (underscoreCount > 1 || leftBracketCount != rightBracketCount || leftBracketCount > 1 || rightBracketCount > 1)
                return false;

            return (numberCount > 1);
        }

        /// <summary>
        /// Divides both sides by the larger of the two overshoot factors, so the side that exceeds
        /// its limit by more lands exactly on that limit. For example, 1000×500 into 200×200 gives
        /// factors of 5 and 2.5, so the result is 200×100. When scaleUp is false and the image
        /// already fits, it keeps its size. The casts to int truncate.
        /// </summary>
        public static Rectangle scaleImage(System.Drawing.Image image, float maxWidth, float maxHeight, bool scaleUp)
        {
            float width = image.Width;
            float height = image.Height;

            float f1 = width / maxWidth;
            float f2 = height / maxHeight;
            float factor = Math.Max(f1, f2);
            if (scaleUp || factor > 1)
            {
                width = width / factor;
                height = height / factor;
            }
            
            return new Rectangle(0, 0, (int)width, (int)height);
        }

        public Rectangle getSize()
        {
            try
            {
                // The Bitmap is disposed at once so that the file is not left open.
                Bitmap resize = new Bitmap(path);
                int w = resize.Width;
                int h = resize.Height;
                resize.Dispose();

                return new Rectangle(0, 0, w, h);
            }
            catch (Exception)
            {
            }
            return new Rectangle(0, 0, 0, 0);
        }
        
        public void renameTo(string newFileName)
        {
            try
            {
                // A dot anywhere in the new path, including in a folder name, counts as an
                // extension. Without one, the current extension is appended. newFileName goes to
                // File.Move as given, so it is the full target path, or a path relative to the
                // working directory.
                if (newFileName.LastIndexOf(".") < 0)
                {
                    newFileName += getExt();
                }
                File.Move(path, newFileName);                
                // path changes only after File.Move succeeds. Any failure is swallowed and leaves
                // the object pointing at the old file.
                path = newFileName;
            }
            catch (Exception) {

            }           
        }

        public void rotate(bool antiClockwise)
        {
            System.Drawing.Bitmap oldImage = null;
            try
            {
                // Drops the last four characters, which for a three-letter extension are the dot
                // and the extension, so "/p/a.jpg" becomes "/p/a_bak.jpg".
                string bakPath = path.Substring(0, path.Length - 4) + "_bak" + getExt();
                    
                oldImage = new Bitmap(path);
                System.Drawing.Imaging.ImageFormat fmt = oldImage.RawFormat;

                // Mono's GDI+ (libgdiplus) ignores the JPEG Transformation parameter and saves the
                // image unturned, so under Mono a JPEG is turned like any other format below.
                if (fmt.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid && Type.GetType("Mono.Runtime") == null)
                {                    
                    // The JPEG encoder takes a Transformation parameter and applies the turn while
                    // it writes the file. TransformRotate270 turns the image anticlockwise and
                    // TransformRotate90 turns it clockwise.
                    ImageCodecInfo jgpEncoder = GetEncoderInfo("image/jpeg");
                    System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Transformation;
                    EncoderParameter myEncoderParameter;
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);
                    if (antiClockwise)
                        myEncoderParameter = new EncoderParameter(myEncoder, (long)EncoderValue.TransformRotate270);
                    else
                        myEncoderParameter = new EncoderParameter(myEncoder, (long)EncoderValue.TransformRotate90);

                    myEncoderParameters.Param[0] = myEncoderParameter;
                    
                    oldImage.Save(bakPath, jgpEncoder, myEncoderParameters);
                    
                    // The bitmap is disposed before the original is deleted, because a Bitmap
                    // loaded from a path keeps that file open.
                    oldImage.Dispose();
                }
                else
                {
                    if (!antiClockwise)
                        oldImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    else
                        oldImage.RotateFlip(RotateFlipType.Rotate270FlipNone);

                    // In this branch the pixels are turned in memory and then written back in the
                    // file's own format.
                    oldImage.Save(bakPath, fmt);
                    oldImage.Dispose();
                }

                // The original is replaced only if the rotated copy exists. If the delete fails,
                // the copy is removed and the original stays as it was.
                if (File.Exists(bakPath))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch(Exception e)
                    {
                        Console.Write(e);
                        File.Delete(bakPath);
                        return;
                    }
                    // A File.Move that throws here is caught by the outer handler, and in that
                    // case the rotated copy remains under the "_bak" name.
                    File.Move(bakPath, path);
                }
            }
            catch (Exception)
            {
                // A failed save leaves the source file unlocked.
                if (oldImage != null) oldImage.Dispose();
            }
        }

        /// <summary>
        /// Searches the installed encoders by exact MIME type and returns the first match, or null
        /// if none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
    }
}
