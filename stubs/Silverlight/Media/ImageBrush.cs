// Stands in for the Silverlight 5 runtime (System.Windows.Media.ImageBrush): a brush that reports its
// picture as opened once a source is set (nothing is decoded or drawn).
namespace System.Windows.Media
{
    public sealed class ImageBrush : Brush
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageBrush), new PropertyMetadata(null, OnImageSourceChanged));

        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var brush = (ImageBrush)d;
            if (e.NewValue != null && brush.ImageOpened != null) brush.ImageOpened(brush, new RoutedEventArgs());
        }
    }
}
