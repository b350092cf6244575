/*
 * Defines the undo action kinds MoveCard and MoveStack inside UndoModel.
 */
using UnityEngine;

public class UndoModel
{
    public enum Actions
    {
        MoveCard,
        MoveStack
    }

    private void saveAction()
    {
        
    }

    private void clearAction()
    {
        
    }

    private void getAction()
    {
        
    }
}
