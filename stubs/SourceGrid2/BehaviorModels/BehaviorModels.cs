// Stand-in for SourceGrid2: the behaviour interface that cells call on user actions.
using System.Collections.ObjectModel;

namespace SourceGrid2.BehaviorModels
{
    /// <summary>Handlers a cell calls when the user acts on it; add one to a cell's Behaviors.</summary>
    public interface IBehaviorModel
    {
        void OnContextMenuPopUp(PositionContextMenuEventArgs e);
        void OnMouseDown(PositionMouseEventArgs e);
        void OnMouseUp(PositionMouseEventArgs e);
        void OnMouseMove(PositionMouseEventArgs e);
        void OnMouseEnter(PositionEventArgs e);
        void OnMouseLeave(PositionEventArgs e);
        void OnKeyUp(PositionKeyEventArgs e);
        void OnKeyDown(PositionKeyEventArgs e);
        void OnKeyPress(PositionKeyPressEventArgs e);
        void OnDoubleClick(PositionEventArgs e);
        void OnClick(PositionEventArgs e);
        void OnFocusLeaving(PositionCancelEventArgs e);
        void OnFocusLeft(PositionEventArgs e);
        void OnFocusEntering(PositionCancelEventArgs e);
        void OnFocusEntered(PositionEventArgs e);
        void OnValueChanged(PositionEventArgs e);
        void OnEditStarting(PositionCancelEventArgs e);
        void OnEditEnded(PositionCancelEventArgs e);

        /// <summary>A cell takes the focus only when all its behaviours allow it.</summary>
        bool CanReceiveFocus { get; }
    }

    public class BehaviorModelCollection : Collection<IBehaviorModel>
    {
    }
}
