/*
 * Turns editor glyphs into System.Drawing icons for Shaderlab symbol kinds. GetIcon maps a kind to
 * a standard glyph group from the glyph service and converts the WPF bitmap into an in-memory .ico
 * file that wraps the image as PNG data. It then caches the result per kind. Dispose releases
 * every cached icon and empties the cache, so icons handed out earlier must not be used after it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Drawing;
using ShaderlabVSPro.LanguageServices;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.VisualStudio.Language.Intellisense;

namespace ShaderlabVSPro.Shaderlab
{
    class ShaderlabNavigateToIconFactory : IDisposable
    {
        private readonly IGlyphService glyphService;
        /// <summary>
        /// Holds only kinds that produced an icon; a kind whose glyph lookup yields nothing is
        /// looked up again on every call.
        /// </summary>
        private readonly Dictionary<ShaderlabKindType, Icon> iconCache = new Dictionary<ShaderlabKindType, Icon>();

        public ShaderlabNavigateToIconFactory(IGlyphService glyphService)
        {
            this.glyphService = glyphService;
        }
        /// <summary>
        /// Builds a single-image ICO file: a 6-byte header, one 16-byte directory entry, then the
        /// PNG-encoded bitmap as the image data.
        /// </summary>
        private static Icon ConvertBitmapSourceToIcon(BitmapSource bmpSource)
        {
            PngBitmapEncoder bmpEncoder = new PngBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(bmpSource));

            using (MemoryStream stream = new MemoryStream())
            {
                long filePosition;
                long endOfData;
                //creates windows icon (.ico) header
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    // ICO header fields in order: reserved 0, type 1 for an icon, and an image
                    // count of 1.
                    writer.Write((short)0);
                    writer.Write((short)1);
                    writer.Write((short)1);
                    // Width and height are single bytes, so a 256-pixel side wraps to 0, which the
                    // ICO format reads as 256; colour count and reserved follow as 0.
                    writer.Write((byte)bmpSource.PixelWidth);
                    writer.Write((byte)bmpSource.PixelHeight);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    // Colour planes and bits per pixel are written as 0.
                    writer.Write((short)0);
                    writer.Write((short)0);
                    // Flushed so stream.Position counts every byte written so far, which is 14 at
                    // this point.
                    writer.Flush();

                    filePosition = stream.Position;
                    writer.Write((int)0);//placeholder, will be replaced with size of png data

                    // Offset of the image data: the stream holds 18 bytes after the placeholder,
                    // plus 4 for this offset field itself, which gives 22, right after the
                    // directory entry.
                    endOfData = stream.Length + 4;
                    writer.Write((int)endOfData);
                }
                // The PNG bytes land at offset 22, as recorded in the directory entry.
                bmpEncoder.Save(stream);//Write png data as Icon format
                stream.Position = filePosition;
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    // Patches the placeholder with the PNG length, the total stream length minus
                    // the 22 header bytes.
                    writer.Write((int)(stream.Length - endOfData));//size of png data
                }
                // Rewound so Icon reads the file starting from its header.
                stream.Position = 0;
                return new Icon(stream);
            }
        }
        /// <summary>
        /// Returns a cached icon when there is one; otherwise it picks a glyph by kind, with
        /// Property and Macros sharing the property glyph and Literal and Constants sharing the
        /// constant glyph.
        /// </summary>
        public Icon GetIcon(ShaderlabKindType kind)
        {
            Icon icon;
            if (iconCache.TryGetValue(kind, out icon)) return icon;

            BitmapSource bmpSource = null;
            switch (kind)
            {
                case ShaderlabKindType.Type:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupClass, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Property:
                case ShaderlabKindType.Macros:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Event:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupEvent, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Field:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupField, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.KeyWords:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Method:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupMethod, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Literal:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupConstant, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                //My own additions
                case ShaderlabKindType.Values:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupValueType, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Constants:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupConstant, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Variables:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupVariable, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Folder:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphOpenFolder, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.File:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphBscFile, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
                case ShaderlabKindType.Snippet:
                    bmpSource = glyphService.GetGlyph(StandardGlyphGroup.GlyphCSharpExpansion, StandardGlyphItem.GlyphItemPublic) as System.Windows.Media.Imaging.BitmapSource;
                    break;
            }

            // A glyph that is not a BitmapSource makes the as cast yield null, and kinds with no
            // case leave bmpSource null; both give a null icon that is not cached.
            if (bmpSource != null)
            {
                icon = ConvertBitmapSourceToIcon(bmpSource);
                iconCache.Add(kind, icon);
            }
            else
            {
                icon = null;
            }
            return icon;
        }

        public void Dispose()
        {
            // Callers hold these same instances, so disposing them here also invalidates icons
            // already handed out.
            foreach (Icon icon in this.iconCache.Values)
            {
                icon.Dispose();
            }
            this.iconCache.Clear();
        }
    }
}
