/*
 * Labels the preview controls from resources and lets the user drag a crop rectangle on
 * CropCanvas. The rectangle is written into the PreviewViewModel that serves as DataContext.
 */
using QuickScanTool.ViewModels;
using QuickScanToolResources.Properties;
using System.Windows;
using System.Windows.Input;

namespace QuickScanTool.Views
{
    public partial class PreviewDialog : Window
    {
        private Point _cropStart;

        public PreviewDialog()
        {
            InitializeComponent();
            Title = Resource.PREVIEW_TITLE;
            RotateLeftButton.Content = Resource.PREVIEW_ROTATE_LEFT;
            RotateRightButton.Content = Resource.PREVIEW_ROTATE_RIGHT;
            FlipLeftRightButton.Content = Resource.PREVIEW_FLIP_LEFT_RIGHT;
            FlipTopBottomButton.Content = Resource.PREVIEW_FLIP_TOP_BOTTOM;
            CropCheckBox.Content = Resource.PREVIEW_CROP;
            ApplyButton.Content = Resource.PREVIEW_APPLY;
            CancelButton.Content = Resource.PREVIEW_CANCEL;
        }

        private void OnCropStart(object sender, MouseButtonEventArgs e)
        {
            _cropStart = e.GetPosition(CropCanvas);
            // Capturing keeps move events coming while the pointer is outside the canvas, until
            // OnCropEnd releases it.
            CropCanvas.CaptureMouse();
        }

        private void OnCropMove(object sender, MouseEventArgs e)
        {
            // A Rect built from two points works for a drag in any direction. Intersecting it with
            // the canvas size keeps it inside the canvas, and gives Rect.Empty when the two do not
            // overlap.
            if (CropCanvas.IsMouseCaptured)
            {
                ((PreviewViewModel)DataContext).rectangle = Rect.Intersect(new Rect(_cropStart, e.GetPosition(CropCanvas)), new Rect(CropCanvas.RenderSize));
            }
        }

        private void OnCropEnd(object sender, MouseButtonEventArgs e)
        {
            CropCanvas.ReleaseMouseCapture();
        }
    }
}
