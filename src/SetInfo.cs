/*
 * What MarbleBlock.GetColorSetInfo counts for one colour over the paths' blocks: how many runs
 * (sets) of it there are and the length of the longest. A class, since the counts are raised in
 * place in the dictionary that holds it.
 */
public class SetInfo
{
    public int numSets;
    public int maxSetLength;
}
