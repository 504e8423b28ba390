using GalaSoft.MvvmLight;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.UniversalAccessibility;
using QuickScanToolModels.Dialog;
using QuickScanToolModels.Profile;
using QuickScanToolPostProcess.Email;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using TwainDriver;

namespace QuickScanTool.ViewModels
{
    /// <summary>
    /// The scan window's work: takes the pages from the scanner with its current settings, applies
    /// the profile's rotation, flips and crop to each, writes them in the profile's file format
    /// (or hands them to the mail client) and runs the after-scan action. In preview mode it takes
    /// one page and keeps it for the preview dialog.
    /// </summary>
    public class ScanViewModel : ViewModelBase
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly TwainScanner _scanner;
        private readonly Profile _profile;
        private readonly bool _preview;

        public ScanViewModel(TwainScanner scanner, Profile profile, bool preview)
        {
            _scanner = scanner;
            _profile = profile;
            _preview = preview;
        }

        /// <summary>
        /// YES when the scan was written (or the preview page taken), NO when it failed.
        /// </summary>
        public DialogResult Result { get; private set; } = DialogResult.NO;

        public BitmapSource PreviewPage { get; private set; }

        public void Scan()
        {
            try
            {
                var pages = _scanner.AcquirePages(_preview).Select(ToBitmap).ToList();
                if (_preview)
                {
                    PreviewPage = pages.FirstOrDefault();
                    Result = PreviewPage != null ? DialogResult.YES : DialogResult.NO;
                    return;
                }
                pages = pages.Select(Transform).ToList();
                // E-mail writes to the folder (and runs the after-scan action) only for a local copy.
                var files = _profile.ScanDestination == ScanDestination.Email && !_profile.SaveLocalCopy ? null : Write(pages, _profile.FolderDestination);
                if (_profile.ScanDestination == ScanDestination.Email)
                {
                    new SendToEmail().Send(Write(pages, SendToEmail.TempDataFolder));
                }
                if (files != null && _profile.AfterScanEvent == AfterScanEvent.Open_file)
                {
                    Process.Start(files[0]);
                }
                else if (files != null && _profile.AfterScanEvent == AfterScanEvent.Open_folder)
                {
                    Process.Start(_profile.FolderDestination);
                }
                Result = DialogResult.YES;
            }
            catch (Exception e)
            {
                log.Error("Scan failed", e);
                Result = DialogResult.NO;
            }
        }

        private static BitmapSource ToBitmap(ScanPage page)
        {
            var format = page.BitsPerPixel == 24 ? PixelFormats.Bgr24 : page.BitsPerPixel == 8 ? PixelFormats.Gray8 : PixelFormats.BlackWhite;
            var bitmap = BitmapSource.Create(page.Width, page.Height, page.Resolution, page.Resolution, format, null, page.Pixels, page.Stride);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Flips, then rotates, as the preview dialog shows it; the crop rectangle is in pixels of
        /// the flipped and rotated preview page.
        /// </summary>
        private BitmapSource Transform(BitmapSource page)
        {
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(_profile.FlipVertical ? -1 : 1, _profile.FlipHorizontal ? -1 : 1));
            transform.Children.Add(new RotateTransform(_profile.AngleRotation));
            BitmapSource result = new TransformedBitmap(page, transform);
            if (_profile.Crop && _profile.CropWidth > 0 && _profile.CropHeight > 0)
            {
                double scale = page.DpiX / TwainScanner.PreviewResolution;
                var rect = Rect.Intersect(new Rect(_profile.CropX * scale, _profile.CropY * scale, _profile.CropWidth * scale, _profile.CropHeight * scale), new Rect(0, 0, result.PixelWidth, result.PixelHeight));
                result = new CroppedBitmap(result, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));
            }
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Writes the pages under the profile's file name into the folder: one file a page for
        /// JPEG, TIFF and separated files, else one file; returns the files written.
        /// </summary>
        private List<string> Write(IList<BitmapSource> pages, string folder)
        {
            Directory.CreateDirectory(folder);
            Action<IList<BitmapSource>, string> write;
            string extension;
            bool perPage = _profile.FileSeparation;
            switch (_profile.FileFormat)
            {
                case FileFormat.JPEG:
                    write = (p, file) => File.WriteAllBytes(file, Jpeg(p[0]).ToArray());
                    extension = ".jpg";
                    perPage = true;
                    break;
                case FileFormat.TIFF:
                case FileFormat.Multi_Page_TIFF:
                    write = WriteTiff;
                    extension = ".tif";
                    perPage = _profile.FileFormat == FileFormat.TIFF;
                    break;
                case FileFormat.Microsoft_XPS:
                    write = WriteXps;
                    extension = ".xps";
                    break;
                default:
                    write = WritePdf;
                    extension = ".pdf";
                    break;
            }
            var files = new List<string>();
            for (int i = 0; i < (perPage ? pages.Count : 1); i++)
            {
                var file = Unique(Path.Combine(folder, _profile.FileName + (perPage ? "_" + (i + 1).ToString("D3") : "") + extension));
                write(perPage ? new[] { pages[i] } : pages, file);
                files.Add(file);
            }
            return files;
        }

        /// <summary>
        /// A file name not yet taken: "Scan (2).pdf" when "Scan.pdf" exists.
        /// </summary>
        private static string Unique(string file)
        {
            var result = file;
            for (int n = 2; File.Exists(result); n++)
            {
                result = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + " (" + n + ")" + Path.GetExtension(file));
            }
            return result;
        }

        /// <summary>
        /// The page as JPEG: High Compression PDF compresses by its compression setting, the other
        /// formats by Quality.
        /// </summary>
        private MemoryStream Jpeg(BitmapSource page)
        {
            var compression = _profile.CompressionQuality == CompressionQuality.XHigh ? 20 : _profile.CompressionQuality == CompressionQuality.High ? 35 : 50;
            var encoder = new JpegBitmapEncoder { QualityLevel = _profile.FileFormat == FileFormat.High_Compression_PDF ? compression : Math.Max(1, _profile.Quality) };
            encoder.Frames.Add(BitmapFrame.Create(page.Format == PixelFormats.BlackWhite ? new FormatConvertedBitmap(page, PixelFormats.Gray8, null, 0) : page));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return stream;
        }

        private static void WriteTiff(IList<BitmapSource> pages, string file)
        {
            var encoder = new TiffBitmapEncoder();
            foreach (var page in pages)
            {
                encoder.Frames.Add(BitmapFrame.Create(page));
            }
            using (var stream = File.Create(file))
            {
                encoder.Save(stream);
            }
        }

        private void WriteXps(IList<BitmapSource> pages, string file)
        {
            var document = new FixedDocument();
            foreach (var page in pages)
            {
                var image = BitmapFrame.Create(Jpeg(page));
                var fixedPage = new FixedPage { Width = image.Width, Height = image.Height };
                fixedPage.Children.Add(new Image { Source = image, Width = image.Width, Height = image.Height });
                fixedPage.Measure(new Size(image.Width, image.Height));
                fixedPage.Arrange(new Rect(0, 0, image.Width, image.Height));
                document.Pages.Add(new PageContent { Child = fixedPage });
            }
            using (var xps = new XpsDocument(file, FileAccess.ReadWrite))
            {
                XpsDocument.CreateXpsDocumentWriter(xps).Write(document);
            }
        }

        private void WritePdf(IList<BitmapSource> pages, string file)
        {
            var document = new PdfDocument();
            UAManager structure = null;
            // PDFsharp writes PDF/A-1a for both PDF/A choices; that is a tagged PDF, so each page
            // image is a figure.
            if (_profile.PDFA != PDFA.PDF)
            {
                document.SetPdfA();
                structure = UAManager.ForDocument(document);
            }
            foreach (var page in pages)
            {
                var pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromInch(page.PixelWidth / page.DpiX);
                pdfPage.Height = XUnit.FromInch(page.PixelHeight / page.DpiY);
                using (var gfx = XGraphics.FromPdfPage(pdfPage))
                {
                    structure?.StructureBuilder.BeginElement(PdfIllustrationElementTag.Figure, _profile.FileName, new XRect(0, 0, pdfPage.Width.Point, pdfPage.Height.Point));
                    gfx.DrawImage(XImage.FromStream(Jpeg(page)), 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                    structure?.StructureBuilder.End();
                }
            }
            document.Save(file);
        }
    }
}
