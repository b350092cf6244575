/*
 * Tells the delegate which options row was selected.
 */
using UnityEngine;

public interface IOptionCellDelegate
{
    void optionSelected(int row);
}
