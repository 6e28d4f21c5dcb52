using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace iMobility
{
    /// <summary>
    /// The tray icons cut from one image strip (a file or a pack:// resource) of square frames: no networks, disconnected,
    /// connected and error, then the frames of the connecting animation.
    /// </summary>
    internal class IconImageStrip
    {
        public IconImageStrip(string iconURI)
        {
            FormsIconList = new List<Icon>();
            var uri = new Uri(iconURI, UriKind.RelativeOrAbsolute);
            // pack:// images come from the application's resources, others are files.
            using (Stream stream = (uri.IsAbsoluteUri && uri.Scheme == "pack")
                ? System.Windows.Application.GetResourceStream(uri).Stream
                : File.OpenRead(uri.IsAbsoluteUri ? uri.LocalPath : iconURI))
            using (var strip = new Bitmap(stream))
            {
                int size = strip.Height;
                var frames = new List<Icon>();
                for (int x = 0; x + size <= strip.Width; x += size)
                {
                    using (var frame = strip.Clone(new Rectangle(x, 0, size, size), strip.PixelFormat))
                    {
                        frames.Add(Icon.FromHandle(frame.GetHicon()));
                    }
                }
                FormsNoNetworksIcon = frames.Count > 0 ? frames[0] : null;
                FormsDisconnectedIcon = frames.Count > 1 ? frames[1] : FormsNoNetworksIcon;
                FormsConnectedIcon = frames.Count > 2 ? frames[2] : FormsDisconnectedIcon;
                FormsErrorIcon = frames.Count > 3 ? frames[3] : FormsDisconnectedIcon;
                for (int i = 4; i < frames.Count; i++)
                {
                    FormsIconList.Add(frames[i]);
                }
            }
        }

        public Icon FormsNoNetworksIcon { get; private set; }
        public Icon FormsDisconnectedIcon { get; private set; }
        public Icon FormsConnectedIcon { get; private set; }
        public Icon FormsErrorIcon { get; private set; }

        /// <summary>
        /// The frames shown in turn while a connection is being made.
        /// </summary>
        public List<Icon> FormsIconList { get; private set; }
    }
}
