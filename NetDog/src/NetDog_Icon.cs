/*
 * Static image and serialization helpers. They binary-serialize an object to bytes, load an image
 * from a relative URI with caching, and build an image from raw bytes such as a stored head
 * picture.
 */
using System;
using System.Collections.Generic;
using defIpMsg = NetDog_Ipmsg.Definitions;
using System.Windows.Media.Imaging;
using NetDog_Lib;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;


namespace NetDog
{
    public static class NetDog_Icon
    {
        /// <summary>
        /// Shared by all callers for the life of the process. Entries are never removed, so the
        /// same name string always returns the same BitmapImage instance.
        /// </summary>
        private static Dictionary<string, BitmapImage> Simg = new Dictionary<string, BitmapImage>();

        public static byte[] SerializableTOByte(object nui)
        {
            IFormatter formatter = new BinaryFormatter();
            MemoryStream outStream = new MemoryStream();
            formatter.Serialize(outStream, nui);
            outStream.Seek(0, SeekOrigin.Begin);
            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // bytes written, so trailing zero bytes may follow the serialized data. The Seek does
            // not change what is returned.
            return outStream.GetBuffer();
        }
        public static BitmapImage ReadIcon(string name)
        {
            // The lookup uses the exact string, so two spellings of one path create two separate
            // cached images.
            if (Simg.ContainsKey(name))
            {
                return Simg[name];
            }
            else
            {
                BitmapImage iconSource = new BitmapImage();
                iconSource.BeginInit();
                iconSource.UriSource = new Uri(name, UriKind.Relative);
                iconSource.EndInit();
                Simg.Add(name, iconSource);
                return iconSource;
            }
        }

        public static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage image = null;
            // Any exception thrown while building the image, such as the ArgumentNullException
            // from a null array, is swallowed and null is returned, so callers must check for
            // null.
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(byteArray);
                image.EndInit();
            }
            catch
            {
                image = null;
            }
            return image;
        }
    }
}
