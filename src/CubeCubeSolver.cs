/*
 * Decides whether play is stuck: true only when the spawner holds at least one shape and none of
 * them fits anywhere on the grid given to setupGrid, while an empty spawner counts as not
 * finished.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CubeCubeSolver {
    private GameGrid gameGrid;

    public void setupGrid(GameGrid newGrid) {
        gameGrid = newGrid;   
    }

    public bool checkGameComplete() {
        if (ShapeSpawnerView.instance.shapes.Count <= 0)
            return false;

        foreach (GameShape gameShape in ShapeSpawnerView.instance.shapes) {
            if (gameGrid.canPlaceShapeAnywhere(gameShape))
                return false;
        }

        return true;
    }
}
