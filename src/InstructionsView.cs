/*
 * Shows a paged instruction overlay. It fades the listed hideObjs out, limits the main camera to
 * the UI layer, sets up every page and shows the first one. Page changes from the scroll view show
 * the new page. Hiding restores the camera mask, deactivates the view and notifies the delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstructionsView : MonoBehaviour, IPagedScrollDelegate {

    public IInstructionViewDelegate viewDelegate;

    public PagedScrollView scrollView;

    public InstructionPage[] pages;

	public GameObject[] hideObjs;

    public FTUEAudioModel audioModel;

    public void showInstructions() {
        showInstructions(null);
    }

    public void showInstructions(IInstructionViewDelegate del = null) {
        
        this.viewDelegate = del;
        
        // Show the base
        gameObject.SetActive(true);
        gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        // The camera renders only the UI layer until hideInstructions restores all layers.
        Camera.main.cullingMask = Layers.MaskIn(Layers.Preset.UI);
        
		foreach (var obj in hideObjs) {
            if (obj == null) {
                // Pauses the editor when an entry is null.
                Debug.Break();
            }

            CanvasGroup group = obj.GetComponent<CanvasGroup>();
			if (group != null) {
				group.alpha = 0f;
			}
		}

        // Setup the first page
        for (int i = 0; i < pages.Length; i++) {
            // Every page is reset before the first one is shown, so revisited pages animate again.
            pages[i].setupPage();
        }

        scrollView.pageDelegate = this;
        scrollView.setPage(0, false);

        pages[0].showPage(true);

        audioModel.Play(audioModel.helpShown);
    }

    public void hideInstructions() {

        if (!gameObject.activeInHierarchy) {
            return;
        }

        audioModel.Play(audioModel.helpHide);

        foreach (var obj in hideObjs) {
            StartCoroutine(Anims.fadeIn(obj, 0.3f, 0f, Anims.Modes.EaseInOut));
        }
        // The camera mask, deactivation and delegate call wait until the fade-out ends.
        StartCoroutine(Anims.fadeOut(gameObject, 0.3f, 0f, Anims.Modes.EaseInOut, () => {
            Camera.main.cullingMask = Layers.All;
            gameObject.SetActive(false);

            if (viewDelegate != null) {
                viewDelegate.instructionsDone();
            }
        }));
    }

	public void pageUpdated(int page) {

        // Indices past the end or null page slots are ignored.
        if (pages.Length > page && pages[page] != null) {
            pages[page].showPage(true);
            audioModel.Play(audioModel.pageChanged);
        }
    }
}
