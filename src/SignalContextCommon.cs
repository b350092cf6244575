/*
 * Declares the game's menu events as payload-free signal types and a context that registers all
 * eight with SimpleSignals. GlobalContext.RegisterSignals is given this context, and each type
 * must be registered there before it is invoked.
 */
using SimpleSignals;

public class PauseGameSignal : Signal { }
public class ResumeGameSignal : Signal { }
public class RequestEndGameSignal : Signal { }
public class EndGameSignal : Signal { }
public class SubmitScoreSignal : Signal { }
public class ExitGameSignal : Signal { }
public class NewGameSignal : Signal { }
public class RequestSettingsSignal : Signal { }


public class SignalContextCommon : SignalContext {

    public override void OnRegister() {
        RegisterSignal(typeof(PauseGameSignal));
        RegisterSignal(typeof(ResumeGameSignal));
        RegisterSignal(typeof(RequestEndGameSignal));
        RegisterSignal(typeof(EndGameSignal));
        RegisterSignal(typeof(SubmitScoreSignal));
        RegisterSignal(typeof(ExitGameSignal));
        RegisterSignal(typeof(NewGameSignal));
        RegisterSignal(typeof(RequestSettingsSignal));
    }
}
