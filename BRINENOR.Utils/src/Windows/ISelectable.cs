using System;

namespace BRINENOR.Utils.Windows
{
    /// <summary>
    /// An item that a <see cref="Selector{T}"/> or <see cref="SelectionManager{T}"/> can select.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }

        bool IsSelectable { get; set; }

        event EventHandler Selected;

        event EventHandler Unselected;
    }
}
