// The shared jobs every title rests on: per-title lookups, Anims coroutines, sound settings,
// seeded sequences and experiment cohorts.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SharedJobsTests : EngineTest
{
    [Fact]
    public void AppModelLooksUpScenesThemeAndOrientationPerTitle()
    {
        // With Bubble active, HomeScene must equal the first entry of Bubble's SceneList;
        // switching to Pipe must move it to Pipe's first entry.
        AppModel.ActiveConfig = AppModel.GameConfig.Bubble;
        Assert.Equal(AppModel.SceneList(AppModel.GameConfig.Bubble)[0], AppModel.HomeScene);
        AppModel.ActiveConfig = AppModel.GameConfig.Pipe;
        Assert.Equal(AppModel.SceneList(AppModel.GameConfig.Pipe)[0], AppModel.HomeScene);
        // Pipe's game scene must differ from its home scene.
        Assert.NotEqual(AppModel.HomeScene, AppModel.GameScene(AppModel.GameConfig.Pipe));
        Assert.True(AppModel.SkillzEnabled);

        // TriPeaks is expected to get "klo-theme.json" and to log a warning that appmodel defines
        // no theme for it, while Spider resolves to some other file.
        Assert.Equal("klo-theme.json", AppModel.ThemeFile(AppModel.GameConfig.TriPeaks));
        Assert.Contains(Debug.Lines, l => l.StartsWith("Warning: No theme file defined in appmodel for TriPeaks"));
        Assert.NotEqual("klo-theme.json", AppModel.ThemeFile(AppModel.GameConfig.Spider));

        Assert.True(AppModel.OrientationLandscape(AppModel.GameConfig.Golf));
        Assert.False(AppModel.OrientationLandscape(AppModel.GameConfig.Bubble));
    }

    [Fact]
    public void AnimsMoveAndFadeOverFrames()
    {
        GameObject go = new GameObject("anim", typeof(RectTransform));
        Image image = go.AddComponent<Image>();
        Anims runner = go.AddComponent<Anims>();
        bool done = false;
        // Both coroutines run on the same Anims component. The move goes linearly from x 0 to x
        // 10, and the callback sets done only when the move finishes.
        runner.StartCoroutine(Anims.move(go.transform, Vector3.zero, new Vector3(10, 0, 0), 1f, 0f, Anims.Modes.Linear, () => done = true));
        runner.StartCoroutine(Anims.fadeOut(image, 1f, 0f, Anims.Modes.Linear));

        // Half of the one-second run has passed, so linear progress gives x near 5 and alpha near
        // 0.5. The ranges allow a frame of slack either way.
        Engine.RunSeconds(0.5f);
        Assert.InRange(go.transform.position.x, 4f, 6f);
        Assert.InRange(image.color.a, 0.4f, 0.6f);
        Assert.False(done);

        // In total 0.5 + 0.6 = 1.1 s has passed, beyond the end, so both values must sit exactly
        // on their targets and the callback must have run.
        Engine.RunSeconds(0.6f);
        Assert.Equal(10f, go.transform.position.x, 3);
        Assert.Equal(0f, image.color.a, 3);
        Assert.True(done);
    }

    [Fact]
    public void AudioSettingsAreSavedToAndReadFromPlayerPrefs()
    {
        // The base constructor emptied PlayerPrefs, so this load must fall back to 0.75 for sounds
        // and 0.6 for music.
        AudioModel.loadSettings();
        Assert.Equal(0.75f, AudioModel.audioVolume, 3);
        Assert.Equal(0.6f, AudioModel.musicVolume, 3);

        // Volumes are stored as whole percentages. The test expects 0.456 to become 46 (45.6
        // rounded) and 1.3 to be held at 100.
        AudioModel.setVolumeAudio(0.456f);
        AudioModel.setVolumeMusic(1.3f);
        AudioModel.enableAudio(false);
        Assert.Equal(46, PlayerPrefs.GetInt("AudioVolume"));
        Assert.Equal(100, PlayerPrefs.GetInt("MusicVolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("AudioEnabled", 1));

        // The flag is set true in memory first, so reading false back after loadSettings proves it
        // came from the saved pref; 46 reads back as 0.46.
        AudioModel.audioEnabled = true;
        AudioModel.loadSettings();
        Assert.Equal(0.46f, AudioModel.audioVolume, 3);
        Assert.False(AudioModel.audioEnabled);
        // Turns sound back on, because the static flag is separate from PlayerPrefs and DeleteAll
        // does not reset it.
        AudioModel.enableAudio(true);
    }

    [Fact]
    public void MusicSwitchPausesAndResumesTheActiveTrack()
    {
        AudioModel.loadSettings();
        AudioSource music = new GameObject("music").AddComponent<AudioSource>();
        music.clip = new AudioClip();
        music.loop = true;
        music.Play();
        // activeMusic is the source the music switch pauses and resumes.
        AudioModel.activeMusic = music;

        AudioModel.enableMusic(false);
        Assert.False(music.isPlaying);
        Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));

        AudioModel.enableMusic(true);
        Assert.True(music.isPlaying);
        // On resume the source plays at EffectiveVolume of 0.6, the music default loaded above.
        Assert.Equal(AudioModel.EffectiveVolume(0.6f), music.volume, 4);
        // Drops the static reference so no later test acts on this source.
        AudioModel.activeMusic = null;
    }

    [Fact]
    public void SeededRandomSequenceRepeatsFromItsSeed()
    {
        // Two sequences given the same seed must yield the same draws in step.
        SeededRandomSequence a = new SeededRandomSequence(4);
        SeededRandomSequence b = new SeededRandomSequence(4);
        a.setSeed(1234);
        b.setSeed(1234);
        float[] first = new float[10];
        for (int i = 0; i < 10; i++)
        {
            first[i] = a.next();
            Assert.Equal(first[i], b.next());
        }

        // Reseeding must restart the sequence from its first value.
        a.setSeed(1234);
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(first[i], a.next());
        }
        b.setSeed(99);
        Assert.NotEqual(first[0], b.next());
    }

    [Fact]
    public void ExperimentDrawsAWeightedCohortOnceAndLeavesRandomAsItWas()
    {
        // Records the first Random.value after seed 5 and then reseeds, so the assert below shows
        // that drawing a cohort left Unity's global Random state untouched.
        Random.InitState(5);
        float expected = Random.value;
        Random.InitState(5);

        Experiment split = new Experiment("button-colour", 2, 10);
        int cohort = split.getCohort();
        // InRange is inclusive, so 0, 1 and 2 all pass.
        Assert.InRange(cohort, 0, 2);
        Assert.Equal(expected, Random.value);
        // The cohort is kept: asking again, or through a new Experiment with the same name,
        // returns the same value.
        Assert.Equal(cohort, split.getCohort());
        Assert.Equal(cohort, new Experiment("button-colour", 2, 10).getCohort());

        // A fourth argument of 1 must force cohort 1. A second argument of 0 must give cohort 0.
        Assert.Equal(1, new Experiment("fixed", 2, 10, 1).getCohort());
        Assert.Equal(0, new Experiment("broken", 0, 10).getCohort());
        // An unknown name passed with false reports -1.
        Assert.Equal(-1, Experiments.getCohort("none", false));
    }
}
