/*
 * Gives the play label the localized word plus "!" and keeps it updated on language changes, while
 * the object scales between its size and 1.1 in an endless loop.
 */
using UnityEngine;
using DG.Tweening;

public class playAnimator : MonoBehaviour, LocalizationManager.ILocalizationChangeListener
{

    public TextMesh lbl_play;

    // Use this for initialization
    void Start()
    {
        lbl_play.GetComponent<MeshRenderer>().sortingOrder = 11;

        onLocalizationChanged();
        LocalizationManager.Manager.AddListener(this);

        // A loop count of -1 repeats without end; yoyo scales to 1.1 over one second and back.
        transform.DOScale(1.1f, 1.0f).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
    }

    #region localization

    void OnDestroy()
    {
        LocalizationManager.Manager.RemoveListener(this);
    }

    public void onLocalizationChanged()
    {
        lbl_play.text = LocalizationManager.GetString("play") + "!";
    }

    #endregion


    // Update is called once per frame
    void Update()
    {

    }
}
