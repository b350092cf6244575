/*
 * Callbacks the golf game raises across a shot: firing with a direction and force fraction, ball
 * collisions, bounces, stops, holing and removal, and club pull and aim changes. It also includes
 * checks on whether input and ball audio are active.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleSignals;

public interface IGolfGameDelegate
{
    bool fireBall(Vector3 dir, float forcePct);
    void ballCollided(GolfBall ball, Vector3 moveDelta);
    bool ballAudioActive(GolfBall ball);
    void ballBounced(GolfBall ball, int size);
    void ballStopped(GolfBall ball);
    void ballEnteredHole(GolfBall ball);
    void killBall(GolfBall ball, bool nearGround);
    void clubPullStart();
    void clubPullCancel();
    void clubAimUpdate(int degrees);
    void clubAimLoosened();
    void clubAimTightened();
    bool isInputActive();
    bool isShotInputActive();
    bool allowInputResume();
}
