namespace BRINENOR.Shapes.Common
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Represents a visual element used to display an <see cref="IShape"/>.
    /// </summary>
    [TemplatePart(Name = ImagePart, Type = typeof(ImageBrush))]
    public class PictureNode : NodeBase, IDisposable
    {
        /// <summary>
        /// Defines the required template part 'Image'.
        /// </summary>
        public const string ImagePart = "Image";

        /// <summary>
        /// Identifies the <see cref="SourceKey"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty SourceKeyProperty =
            DependencyProperty.Register("SourceKey", typeof(string), typeof(PictureNode), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Source"/> dependency proerty.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Stream), typeof(PictureNode), new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Occurs when the image is loaded successfully.
        /// </summary>
        public event EventHandler LoadingCompleted;

        /// <summary>
        /// Raises the <see cref="LoadingCompleted"/> event.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        private void OnLoadingCompleted(EventArgs e)
        {
            EventHandler handler = this.LoadingCompleted;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs when the image is loaded unsuccessfully.
        /// </summary>
        public event EventHandler<UnhandledExceptionEventArgs> LoadingFailed;

        /// <summary>
        /// Raises the <see cref="LoadingFailed"/> event.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        private void OnLoadingFailed(UnhandledExceptionEventArgs e)
        {
            EventHandler<UnhandledExceptionEventArgs> handler = this.LoadingFailed;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current image is valid or not.
        /// </summary>
        /// <value><c>true</c> if valid image, otherwise <c>false</c>.</value>
        public bool IsValidImage { get; set; }

        /// <summary>
        /// Gets the original stream.
        /// </summary>
        /// <value>The original stream.</value>
        public Stream OriginalStream { get; private set; }

        /// <summary>
        /// Gets or sets the source key of the image. The given key will retrieve a Stream-Instance from a resource collection.
        /// </summary>
        /// <value>The source key.</value>
        public string SourceKey
        {
            get { return this.GetValue(SourceKeyProperty) as string; }
            set { this.SetValue(SourceKeyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the source of the image that is to be displayed in the <see cref="ShapeBase"/>.
        /// </summary>
        /// <value>A value that represents the source of the image.</value>
        public Stream Source
        {
            get { return this.GetValue(SourceProperty) as Stream; }
            set { this.SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Called when [source changed].
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PictureNode p = o as PictureNode;

            if (p != null)
            {
                p.OnSourceChanged(e);
            }
        }

        /// <summary>
        /// Called when [source changed].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // When Source is replaced, the previous stream is disposed. Any stream assigned to
            // Source is therefore owned by this node.
            Stream sourceOld = e.OldValue as Stream;

            if (sourceOld != null)
            {
                sourceOld.Dispose();
            }

            Stream sourceNew = e.NewValue as Stream;

            // Assigning null does not load anything. This is why the cleanup that sets Source to
            // null does not trigger a reload.
            if (sourceNew != null)
            {
                this.LoadImage();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PictureNode"/> class.
        /// </summary>
        public PictureNode()
        {
            this.DefaultStyleKey = typeof(PictureNode);
        }

        #region xaml elements

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.Control.ApplyTemplate"/> event. This event is raised just before UI displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The brush must be bound before loading, because LoadImage does nothing without it.
            // Loading here covers a Source that was assigned before the template was applied.
            this.BindXamlElements();
            this.LoadImage();

            base.OnApplyTemplate();
        }

        /// <summary>
        /// The image control.
        /// </summary>
        private ImageBrush _imageControl;

        /// <summary>
        /// Binds to xaml elements defined in the control template.
        /// </summary>
        private void BindXamlElements()
        {
            _imageControl = this.GetTemplateChild(ImagePart) as ImageBrush;

            if (_imageControl != null)
            {
                _imageControl.ImageFailed += this.image_ImageFailed;
                _imageControl.ImageOpened += this.image_ImageOpened;
            }
        }

        #endregion

        /// <summary>
        /// Occurs when image opened.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        private void image_ImageOpened(object sender, RoutedEventArgs e)
        {
            this.OnLoadingCompleted(EventArgs.Empty);
            // After a successful open, Source is disposed and cleared, so it is null from then on.
            // OriginalStream keeps the copy of the data.
            this.Cleanup(true);
        }

        /// <summary>
        /// Occurs when image failed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="System.Windows.ExceptionRoutedEventArgs"/> that contains the event data.</param>
        private void image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.OnLoadingFailed(new UnhandledExceptionEventArgs(e.ErrorException, false));
            // A failed image also releases Source and marks the image as invalid.
            this.Cleanup(false);
        }

        /// <summary>
        /// Cleanups the specified is valid image.
        /// </summary>
        /// <param name="isValidImage">if set to <c>true</c> [is valid image].</param>
        private void Cleanup(bool isValidImage)
        {
            // Disposing or clearing Source below may run the change callback, which disposes the
            // old value again. ObjectDisposedException is therefore tolerated.
            this.IsValidImage = isValidImage;

            // garbage collection
            try
            {
                // If this is ever called, the source is always safe to dispose
                // because it's used only to display the image once.
                if (this.Source != null)
                {
                    this.Source.Dispose();
                    this.Source = null;
                }
            }
            catch (ObjectDisposedException)
            {
                // by the time cleanup is called, state is safe
            }
        }

        /// <summary>
        /// Loads the image.
        /// </summary>
        private void LoadImage()
        {
            // LoadImage throws when SourceKey is empty. SourceKey must therefore be set before
            // Source is assigned or the template is applied.
            if (string.IsNullOrEmpty(this.SourceKey))
            {
                throw new InvalidOperationException("Source key cannot be null or whitespace.");
            }

            if (_isDisposed)
            {
                throw new ObjectDisposedException("this");
            }

            if (_imageControl != null && this.Source != null)
            {
                // The stream is rewound because it may already have been read, for example by an
                // earlier copy.
                this.Source.Seek(0, SeekOrigin.Begin);

                try
                {
                    this.OriginalStream = new MemoryStream();
                    // CopyStream rewinds both streams to position 0, so SetSource reads the source
                    // from its beginning.
                    CopyStream(this.OriginalStream, this.Source);

                    // create new image bitmap source
                    BitmapSource imageSource = new BitmapImage();
                    imageSource.SetSource(this.Source);

                    // fill brush
                    _imageControl.ImageSource = imageSource;
                }
                catch (Exception e)
                {
                    this.OnLoadingFailed(new UnhandledExceptionEventArgs(e, false));
                    // Listeners are notified first, then the exception still propagates to whoever
                    // set Source or applied the template.
                    throw;
                }
            }
        }

        /// <summary>
        /// Clones the shape.
        /// </summary>
        /// <returns>The clone of the instance.</returns>
        public override IShape Clone()
        {
            IShape clone = base.Clone();
            PictureNode pictureClone = clone as PictureNode;

            if (pictureClone != null)
            {
                // The clone owns its own copy of the stream. A loaded image is kept in
                // OriginalStream (Source is cleared after loading); one not loaded yet is in Source.
                // SourceKey goes first, because setting Source loads the image.
                pictureClone.SourceKey = this.SourceKey;
                Stream image = this.IsValidImage ? this.OriginalStream : this.Source;
                if (image != null)
                {
                    Stream copy = new MemoryStream();
                    CopyStream(copy, image);

                    pictureClone.Source = copy;
                }
            }

            return clone;
        }

        /// <summary>
        /// Copies one stream to another.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        private static void CopyStream(Stream target, Stream source)
        {
            // The data is copied in 5000-byte chunks. Read returns 0 at the end of the stream,
            // which ends the loop.
            byte[] data = new byte[5000];

            int bytesRead = -1;

            while ((bytesRead = source.Read(data, 0, data.Length)) > 0)
            {
                target.Write(data, 0, bytesRead);
            }

            // Both streams are rewound after copying. This requires streams that support setting
            // Position.
            source.Position = 0;
            target.Position = 0;
        }

        #region implementing IDisposable

        /// <summary>
        /// Finalizes an instance of the <see cref="PictureNode"/> class.
        /// </summary>
        ~PictureNode()
        {
            // The finalizer passes false, so Source is not touched from the finalizer thread.
            this.Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> when managed resources should be disposed; otherwise, false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Clearing Source runs the change callback with the disposed stream as the old
                    // value, and that stream is disposed a second time.
                    if (this.Source != null)
                    {
                        this.Source.Dispose();
                        this.Source = null;
                    }
                }

                // The flag is set whether or not managed resources were released. Any later
                // LoadImage throws ObjectDisposedException.
                _isDisposed = true;
            }
        }

        #endregion
    }
}
