/*
 * Wraps a plot model together with an index, a height and an analysis type as an observable
 * object, raising property-change notifications so that bound views refresh. The CRCModel setter
 * raises a notification only when the new value differs from the current one. Index, Height and
 * Type raise one on every assignment. UpdateCRCModel raises the CRCModel notification without
 * replacing the model, for when the same model object's contents change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using OxyPlot;



namespace AP_Tool.ObjectModels
{
    public class CRCModule : ObservableObject
    {
        private ViewResolvingPlotModel _crcModel;
        private int _index;
        private int _height;
        private APAnalysisType type;

        public ViewResolvingPlotModel CRCModel
        {
            get { return _crcModel; }

            set
            {
                // Inside this class, Equals(a, b) resolves to the static object.Equals, which
                // handles nulls. Assigning the same instance again therefore raises nothing, and a
                // caller must use UpdateCRCModel to force a refresh.
                if ( ! Equals(_crcModel, value))
                {
                    _crcModel = value;
                    OnPropertyChanged(nameof(CRCModel));
                }
            }
        }

        /// <summary>
        /// Values are assigned through the properties, so each one raises a notification during
        /// construction. The type defaults to APAnalysisType.None.
        /// </summary>
        public CRCModule(int index, ViewResolvingPlotModel model, int height, APAnalysisType _type = APAnalysisType.None)
        {
                this.CRCModel = model;
                this.Index = index;
                this.Height = height;
                this.Type = _type;
       }

        public int Index
        {
            get 
            { 
                return _index; 
            }
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));

            }
        }

        /// <summary>
        /// Raises the CRCModel change even though the reference is unchanged, because the setter
        /// skips the notification for the same instance.
        /// </summary>
        public void UpdateCRCModel()
        {
            OnPropertyChanged(nameof(CRCModel));
        }

        public int Height
        {
            get 
            { 
                return _height; 
            }
            set
            {
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public APAnalysisType Type { get => type; set 
            {
                type = value;
                OnPropertyChanged(nameof(Type));
            } }
    }
}
