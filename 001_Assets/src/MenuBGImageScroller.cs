/*
 * Scrolls a UI element by a fixed offset each frame and snaps each axis back to its start after it
 * has travelled a tile distance, so a tiled background seems to scroll without end. Start records
 * the origin and enables the child Images, and SwapTileSprites puts one sprite on every child
 * Image.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class MenuBGImageScroller : MonoBehaviour
{
    private Vector2 startPosition;
    private RectTransform rectTransform;

    [SerializeField]
    private int tileSize = 240;
    [SerializeField]
    private float ySpeed = 1f;
    [SerializeField]
    private float xSpeed = 1f;

    void Start()
    {
        rectTransform = (RectTransform)transform;
        startPosition = new Vector2(rectTransform.localPosition.x, rectTransform.localPosition.y);
        foreach (Image image in transform.GetComponentsInChildren<Image>())
        {
            image.enabled = true;
        }
    }

    void Update()
    {
        // Speeds are units per frame and are not scaled by Time.deltaTime.
        rectTransform.localPosition = new Vector2(rectTransform.localPosition.x + xSpeed, rectTransform.localPosition.y + ySpeed);
        // Reset your position once you moved the tile size distance.
        float xValue = Mathf.Abs(startPosition.x - rectTransform.localPosition.x) - tileSize;
        // The y axis resets after twice tileSize and the x axis after one tileSize; with tileSize
        // 240 and ySpeed 1, y snaps back on the frame it is 481 units from its start.
        float yValue = Mathf.Abs(startPosition.y - rectTransform.localPosition.y) - (tileSize * 2);
        if (xValue > 0)
        {
            rectTransform.localPosition = new Vector2(startPosition.x, rectTransform.localPosition.y);
        }
        if(yValue > 0)
        {
            rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, startPosition.y);
        }
    }

    public void SwapTileSprites(Sprite newSprite)
    {
        foreach (Image tileImage in transform.GetComponentsInChildren<Image>())
        {
            tileImage.sprite = newSprite;
        }
    }
}
