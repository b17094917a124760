// Stand-in for the OxyPlot.Wpf package, which is not served here: PlotView shows its model as the
// PNG image that OxyPlot.SkiaSharp's exporter makes of it at the control's size; it draws no chart
// of its own and takes no mouse or key input.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Wpf
{
    public class PlotView : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, OnModelChanged));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// Attaches the new model to this view, so that its InvalidatePlot reaches this view. The old model is
        /// let go only while it is still attached here, as another view may have taken it over.
        /// </summary>
        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            if (e.OldValue is PlotModel old && old.PlotView == view)
                ((IPlotModel)old).AttachPlotView(null);
            if (e.NewValue is PlotModel model)
                ((IPlotModel)model).AttachPlotView(view);
            view.InvalidateVisual();
        }

        /// <summary>
        /// Called by the model's InvalidatePlot, also from timer threads: redraws on the view's thread. The
        /// exporter updates the model's data on every draw, so updateData needs no handling here.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var model = Model;
            if (model == null || ActualWidth < 1 || ActualHeight < 1)
                return;
            var png = new MemoryStream();
            lock (model.SyncRoot)
                new PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight }.Export(model, png);
            png.Position = 0;
            drawingContext.DrawImage(BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), new Rect(RenderSize));
        }

        // Without input there is no tracker, zoom rectangle, cursor change or copy to ask for.
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void HideTracker() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void HideZoomRectangle() { }
        public void SetCursorType(CursorType cursorType) { }
        public void SetClipboardText(string text) { }
    }
}
