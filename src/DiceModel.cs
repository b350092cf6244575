// A die for the backgammon board, rolled through the tournament's random so that a match's rolls repeat.
public static class DiceModel
{
    public static int roll()
    {
        return MultiplayerModel.Random.Range(1, 7);
    }
}
