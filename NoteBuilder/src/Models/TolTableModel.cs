using Caliburn.Micro;
using NoteBuilder.ViewModels;

namespace NoteBuilder.Models
{
    /// <summary>
    /// One row of a category's GTol auto-scale table. Changing a row's upper bound re-chains the
    /// From values of the rows below it in the owning dialog.
    /// </summary>
    public class TolTableModel : PropertyChangedBase
    {
        private readonly GtolAutoScaleViewModel _owner;
        private double _tolerance;
        private double _from;
        private double _to;

        public TolTableModel(GtolAutoScaleViewModel owner)
        {
            _owner = owner;
        }

        public double Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; NotifyOfPropertyChange(nameof(Tolerance)); }
        }
        public double From
        {
            get { return _from; }
            set { _from = value; NotifyOfPropertyChange(nameof(From)); }
        }
        public double To
        {
            get { return _to; }
            set
            {
                _to = value;
                NotifyOfPropertyChange(nameof(To));
                if (_owner != null && _owner.TolTable != null && _owner.TolTable.Contains(this))
                {
                    _owner.UpdateFromValues();
                }
            }
        }
    }
}
