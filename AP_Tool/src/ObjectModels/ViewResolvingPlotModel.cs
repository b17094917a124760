/*
 * Re-implements IPlotModel.AttachPlotView. When a different view is attached while one is already
 * present, the base implementation is called first with null and then with the new view; any other
 * call passes straight to the base.
 */
using OxyPlot;
using System;
using System.Linq;
using System.Reflection;

namespace AP_Tool.ObjectModels
{
    public class ViewResolvingPlotModel : PlotModel, IPlotModel
    {
        static readonly Type BaseType = typeof(ViewResolvingPlotModel).BaseType;

        /// <summary>
        /// The base method is looked up once by reflection as a private, final method of PlotModel
        /// whose name ends with AttachPlotView.
        /// </summary>
        static readonly MethodInfo BaseAttachMethod =
          BaseType.GetMethods(BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance)
          .Where(methodInfo => methodInfo.IsFinal && methodInfo.IsPrivate).FirstOrDefault(methodInfo => methodInfo.Name.EndsWith("AttachPlotView"));

        void IPlotModel.AttachPlotView(IPlotView plotView)
        {
            if (plotView != null && PlotView != null && !plotView.Equals(PlotView))
            {
                BaseAttachMethod.Invoke(this, new object[] { null });
                BaseAttachMethod.Invoke(this, new object[] { plotView });
            }
            else
                BaseAttachMethod.Invoke(this, new object[] { plotView });
        }

    }
}
