/*
 * Shows a zoomable captured image for marking lesions. On load the control registers itself with
 * its LesionMarkerVM as the annotator, so the view model can call back into it. It turns pointer
 * positions on the displayed image, including the last right-click, into capture-buffer pixel
 * coordinates. It keeps its view model across unload and restores it on the next load. It can also
 * flatten the annotated view into one image file per edited image.
 */
using Emgu.CV.Structure;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.UI.ImageTools.ViewModels;
using Dorvetec.Trinethra.Util;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using cvColor = System.Drawing.Color;
using cvPoint = System.Drawing.Point;
using Size = System.Windows.Size;

namespace Dorvetec.Trinethra.UI.ImageTools.Views
{
    /// <summary>
    /// Interaction logic for LesionMarker.xaml
    /// </summary>
    public partial class LesionMarker : UserControl, ILesionMarker
    {
        /// <summary>
        /// Position of the last right-button release, in display coordinates on capturedimage. It
        /// stays (0,0) until the first right-click and is scaled to capture pixels only when read.
        /// </summary>
        private Point DeleteLesion;
        /// <summary>
        /// Holds the view model taken off at the last unload, so that a later load with an empty
        /// DataContext can put it back.
        /// </summary>
        private LesionMarkerVM _unloadedVm;
        public LesionMarker()
        {
            Loaded += LesionMarker_Loaded;
            InitializeComponent();
            Unloaded += LesionMarker_Unloaded;
        }
        private void LesionMarker_Loaded(object sender, EventArgs e)
        {
            var vmObject = (DataContext as LesionMarkerVM);
            if (vmObject == null && _unloadedVm != null)
            {
                // Puts back the view model that unload cleared, before registering this control as
                // its annotator.
                DataContext = _unloadedVm;
                vmObject = _unloadedVm;
            }
            vmObject.LesionMarkerAnnotator = this;
        }

        private void LesionMarker_Unloaded(object sender, EventArgs e)
        {
            // Keeps the view model saved earlier when DataContext is already null, so a second
            // unload does not lose it.
            _unloadedVm = DataContext as LesionMarkerVM ?? _unloadedVm;
            DataContext = null;
            GC.Collect();
        }

        public void Reset()
        {
            imagepane.Reset();
        }

        public void ZoomIn()
        {
            imagepane.ZoomIn();
        }

        public void ZoomOut()
        {
            imagepane.ZoomOut();
        }

        public void SelectTool(string tool)
        {
            imagepane.SelectedTool(tool);
        }


        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The action runs later at Background priority, after the selection change has
                // been handled. ContainerFromIndex can return null when no container exists for
                // that index, hence the early return. Exceptions thrown inside the action are
                // raised later on the dispatcher, not inside this try.
                Action action = () =>
                {
                    images.ScrollIntoView(images.SelectedItem);
                    var selectedIndex = images.SelectedIndex;
                    if (selectedIndex != -1)
                    {
                        var listBoxItem = images.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListBoxItem;
                        if (listBoxItem == null) return;
                        listBoxItem.Focus();
                    }
                };
                Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            catch (Exception exc)
            {
                Logger.LogError("Error while selecting an image", exc);
            }
        }

        /// <summary>
        /// Scales from displayed size to capture size. For example, with a 1000-pixel-wide capture
        /// shown 500 wide, a pointer X of 120.4 becomes 240.8, which Convert.ToInt32 rounds to 241.
        /// </summary>
        public Point GetMousePosition()
        {
            Point p = Mouse.GetPosition(capturedimage);
            int x = Convert.ToInt32(p.X * (ImageBuffers.CaptureWidth / capturedimage.ActualWidth));
            int y = Convert.ToInt32(p.Y * (ImageBuffers.CaptureHeight / capturedimage.ActualHeight));
            return new Point(x, y);
        }
        private void Capturedimage_OnMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DeleteLesion = Mouse.GetPosition(capturedimage);
        }
        /// <summary>
        /// Same scaling as GetMousePosition, applied to the stored right-click point instead of the
        /// live pointer.
        /// </summary>
        public Point GetDeleteLesionPosition()
        {
            Point p = DeleteLesion;
            int x = Convert.ToInt32(p.X * (ImageBuffers.CaptureWidth / capturedimage.ActualWidth));
            int y = Convert.ToInt32(p.Y * (ImageBuffers.CaptureHeight / capturedimage.ActualHeight));
            return new Point(x, y);
        }
        public Point GetImageActualSize()
        {
            return new Point(capturedimage.ActualWidth, capturedimage.ActualHeight);
        }

        public void SaveAnnotations(ImageDetails img)
        {
            try
            {
                // Only edited images are written. The rendered grid is resized to capture
                // dimensions, and any failure is logged instead of thrown.
                if (img.IsEdited)
                {
                    var resizedRender = ReSizeImage.Resize(
                        ImageUtil.BitmapImage2Bitmap(RenderVisualService.RenderToPNGImageSource(this.parentGrid)),
                        ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                    // The absolute check and the relative file paths below both resolve against
                    // the current directory, so they name the same folder.
                    if (!Directory.Exists(Environment.CurrentDirectory + @"\Annotations"))
                        Directory.CreateDirectory(Environment.CurrentDirectory + @"\Annotations");
                    if (File.Exists(@"Annotations\" + img.ImageId + ".jpeg"))
                        File.Delete(@"Annotations\" + img.ImageId + ".jpeg");
                    // Redraws the resized render into a freshly created bitmap and saves that
                    // bitmap in place of the render.
                    using (var newBitmap = new System.Drawing.Bitmap(resizedRender.Width, resizedRender.Height))
                    {
                        using (var canvas = System.Drawing.Graphics.FromImage(newBitmap))
                        {
                            canvas.DrawImage(resizedRender, new System.Drawing.Rectangle(0, 0, newBitmap.Width, newBitmap.Height), 0, 0, resizedRender.Width, resizedRender.Height, System.Drawing.GraphicsUnit.Pixel);
                        }
                        resizedRender.Dispose();
                        resizedRender = newBitmap;
                        resizedRender.Save(@"Annotations\" + img.ImageId + ".jpeg");
                        resizedRender.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LesionMarker Error : While saving Image", ex);
            }
        }
    }
}
