/*
 * Declares an animation sequence that runs as a coroutine and reports its duration.
 */
using System.Collections;

public interface IAnimSeq
{
    IEnumerator show();
    float duration();
}
