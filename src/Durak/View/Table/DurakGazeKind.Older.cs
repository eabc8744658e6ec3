/*
 * Declares DurakGazeKind, an enum with four values, for the table view.
 */
using UnityEngine;

namespace Durak.View.Table
{
    public enum DurakGazeKind { Keep, TableCenter, Seat, Forward }
}
