/*
 * Reads two remote config values and lays out the home screen to match. It shows either a
 * categories layout or a single list without categories. In the categories layout, the carousel,
 * logo and info button can be moved into a separate scrolling container. Initialize must run after
 * Awake, because Awake looks up the carousel and its image. Initialize also chooses which outer
 * scroll rect the category rows pass drags to.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoryConfig : MonoBehaviour
{

    [SerializeField] VerticalLayoutGroup _Categories;
    [SerializeField] CategoryView _CategoryView;
    [SerializeField] RectTransform _NoCategories;
    [SerializeField] NestedLoopVerticalScrollRect _NoCategoriesScrollRect;
    [SerializeField] GameObject _CarouselScroll;
    [SerializeField] RectTransform _CarouselScrollContent;
    [SerializeField] RectTransform _Logo;
    [SerializeField] RectTransform _InfoButton;
    [SerializeField] ScrollRect _CarouselScrollRect;
    [SerializeField] ScrollRect _CategoryScrollRect;

    public bool ShowCategories;
    public bool ShowBannerOnScrollUp;

    Carousel carousel;
    Image carouselImage;

    private void Awake()
    {
        carousel = FindObjectOfType<Carousel>();
        carouselImage = carousel.GetComponent<Image>();
    }

    public void Initialize()
    {
        try
        {
            // If reading the config throws, both flags keep their inspector values and the layout
            // below is still applied from them.
            ShowCategories = FirebaseRemoteConfig.GetConfigValue(RemoteConfigVariables.PROPERTY_CATEGORIES_UI_VERSION).StringValue == RemoteConfigVariables.VARIABLE_CATEGORIES_UI_VERSION_SHOW_CATEGORIES;

            ShowBannerOnScrollUp = FirebaseRemoteConfig.GetConfigValue(RemoteConfigVariables.PROPERTY_CATEGORIES_UI_STICKY_BANNERS).BooleanValue;
        }
        catch (System.Exception e)
        {
            Debug.LogError("(This error should only happen in editor, when playing from menu not splash) " + e);
        }
        if (ShowCategories)
        {
            _Categories.enabled = true;
            _NoCategories.gameObject.SetActive(false);
            
            if(ShowBannerOnScrollUp)
            {
                _CarouselScroll.SetActive(true);
                // Parenting the carousel, logo and info button under the carousel scroll content
                // makes them part of what that scroll view moves, instead of staying fixed above
                // the categories.
                carousel.transform.SetParent(_CarouselScrollContent);
                _Logo.SetParent(_CarouselScrollContent);
                _InfoButton.SetParent(_CarouselScrollContent);
                // CategoryView hands this scroll rect to every row it creates, so it must be set
                // before CategoryView.Initialize runs.
                _CategoryView.ParentScrollRect = _CarouselScrollRect;

            } else
            {
                _CategoryView.ParentScrollRect = _CategoryScrollRect;
                _CarouselScroll.SetActive(false);
            }
        }
        else
        {
            _CarouselScroll.SetActive(false);

            _Categories.enabled = false;
            _NoCategories.gameObject.SetActive(true);
            // Clamped movement stops the list from scrolling past its ends in the layout without
            // categories.
            _CategoryScrollRect.movementType = ScrollRect.MovementType.Clamped;

            carouselImage.enabled = true; 

            if (ShowBannerOnScrollUp)
            {
                _NoCategoriesScrollRect.UseVerticalNormalizedPosition = false;
            } else
            {
                _NoCategoriesScrollRect.UseVerticalNormalizedPosition = true;
            }
        }

    }


}
