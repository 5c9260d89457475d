/*
 * A counter badge whose colour and text are set from outside. Both setters skip the write when the
 * value is unchanged.
 */
using TMPro;
using UnityEngine;

public class HostedCounter : MonoBehaviour
{
    [SerializeField] private GameObject mAdvancementFrame;
    [SerializeField] private GameObject mGenericCounterObject;
    [SerializeField] private TextMeshPro mText;

    private Color mColor;
    private Material mMaterial;

    public GameObject advancementFrame => mAdvancementFrame;
    public GameObject genericCounterObject => mGenericCounterObject;

    public void SetColor(Color counterColor)
    {
        // On the first call this fetches the renderer's material, which Unity gives as a
        // per-renderer instance, and takes its current colour as the baseline for comparison.
        if (mMaterial == null)
        {
            mMaterial = mGenericCounterObject.GetComponent<Renderer>().material;
            mColor = mMaterial.color;
        }

        if (mColor != counterColor)
        {
            mColor = counterColor;
            mMaterial.color = mColor;
        }
    }

    public void SetText(string counterText)
    {
        // Skips reassigning identical text on repeated calls.
        if (mText.text != counterText)
        {
            mText.text = counterText;
        }
    }
}
