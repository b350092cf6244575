/*
 * Callbacks for a match about to begin, with its info, and for exiting.
 */
using UnityEngine;
using UnityEngine.UI;

public interface SkillzMatchDelegate
{
    void matchWillBegin(SkillzSDK.Match matchInfo);
    void skillzWillExit();
}
