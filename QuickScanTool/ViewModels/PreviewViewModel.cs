/*
 * Holds what the preview dialog binds to: the fixed page, the transform values the commands
 * change, and the crop state. The rotation, scale and crop properties raise change notifications
 * through Set, so each command updates the view at once. applyPreview raises none and is read once
 * the dialog has closed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuickScanTool.ViewModels
{
    /// <summary>
    /// The preview dialog's state: the preview page, its rotation, flips (negative scales) and
    /// crop rectangle, in pixels of the rotated and flipped preview page.
    /// </summary>
    public class PreviewViewModel : ViewModelBase
    {
        public PreviewViewModel(BitmapSource page)
        {
            Page = page;
            // Adding 270 instead of subtracting 90 keeps the angle within 0 to 359: from 0 it goes
            // to 270, then to 180.
            RotateLeftCommand = new RelayCommand(() => rotation = (rotation + 270) % 360);
            RotateRightCommand = new RelayCommand(() => rotation = (rotation + 90) % 360);
            // Negating toggles the scale between 1 and -1, so a second press undoes the first.
            FlipVerticalCommand = new RelayCommand(() => scaleX = -scaleX);
            FlipHorizontalCommand = new RelayCommand(() => scaleY = -scaleY);
            ApplyCommand = new RelayCommand<Window>(window =>
            {
                // Set before Close, so that after the dialog is gone a true value marks Apply; any
                // other way of closing leaves it false.
                applyPreview = true;
                window.Close();
            });
        }

        public RelayCommand RotateLeftCommand { get; private set; }

        public RelayCommand RotateRightCommand { get; private set; }

        public RelayCommand FlipVerticalCommand { get; private set; }

        public RelayCommand FlipHorizontalCommand { get; private set; }

        public RelayCommand<Window> ApplyCommand { get; private set; }

        public BitmapSource Page { get; private set; }

        public bool applyPreview { get; set; }

        private double _rotation;
        public double rotation
        {
            get { return _rotation; }
            set { Set(ref _rotation, value); }
        }

        private double _scaleX = 1;
        public double scaleX
        {
            get { return _scaleX; }
            set { Set(ref _scaleX, value); }
        }

        private double _scaleY = 1;
        public double scaleY
        {
            get { return _scaleY; }
            set { Set(ref _scaleY, value); }
        }

        private bool _cropChecked;
        public bool cropChecked
        {
            get { return _cropChecked; }
            set { Set(ref _cropChecked, value); }
        }

        private Rect _rectangle;
        public Rect rectangle
        {
            get { return _rectangle; }
            set { Set(ref _rectangle, value); }
        }
    }
}
