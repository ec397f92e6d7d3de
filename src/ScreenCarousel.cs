/*
 * Slides a strip of screens one rect width to the left per page in a coroutine, and can also jump
 * straight to the first or third screen. NextPage and Transition share the inTransition flag, so a
 * page request made during a slide is ignored.
 */
using System.Collections;

public class ScreenCarousel : UnityEngine.MonoBehaviour
{
    UnityEngine.RectTransform rectTransform;

    int currentBannerId = 0;
    bool inTransition;

    void Awake()
    {
        rectTransform = GetComponent<UnityEngine.RectTransform>();
    }

    public void Evt_NextPage() { NextPage(); }

    UnityEngine.Coroutine NextPage()
    {
        // While a slide is still running, returns null instead of starting another coroutine.
        if (inTransition)
            return null;

        return UI.Instance.StartCoroutine(Transition(TransitionDirection.Left));        
    }

    void Update()
    {
        
    }

    public IEnumerator SetThirdScreen()
    {
        yield return new UnityEngine.WaitForEndOfFrame();
        rectTransform = GetComponent<UnityEngine.RectTransform>();
        // Each screen is one rect width wide, so the third screen starts at minus two widths
        // (width 800 gives -1600).
        rectTransform.anchoredPosition = new UnityEngine.Vector2(-(rectTransform.rect.width * 2), 0);
    }

    public void ResetToFirstScreen() { rectTransform.anchoredPosition = UnityEngine.Vector2.zero; }

    IEnumerator Transition(TransitionDirection dir)
    {
        inTransition = true;

        float newXPos = rectTransform.anchoredPosition.x;

        // The target is one width further left. With width 800, x 0 gives -800 and x -800 gives
        // -1600.
        newXPos = -(rectTransform.rect.width - newXPos);
        float dist = UnityEngine.Mathf.Abs(rectTransform.localPosition.x - newXPos);

        while (dist > .5f)
        {
            // Dividing by the remaining distance makes each step about 2000 * smoothDeltaTime
            // units, so the slide moves at a near-steady speed.
            rectTransform.localPosition = UnityEngine.Vector2.Lerp(rectTransform.localPosition, new UnityEngine.Vector2(newXPos, rectTransform.localPosition.y), UnityEngine.Time.smoothDeltaTime * 2000 / dist);

            yield return null;

            dist = UnityEngine.Mathf.Abs(rectTransform.localPosition.x - newXPos);
        }

        yield return null;

        // Cleared only after one extra frame, so no new page can start in the same frame the slide
        // finishes.
        inTransition = false;
    }
}
