/*
 * Queues news messages with an avatar and shows them one at a time as ticker items inside a mask.
 * OnShowNews loads the avatar sprite when the message arrives and enqueues it. Every 20th frame,
 * Update spawns the next item if the current one is missing, inactive or fading out, and passes it
 * the ticker's width.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewsTicker : MonoBehaviour
{
    public Transform MaskContainer;
    public NewsTickerItem TickerItemPrefab;
    private RectTransform rekt;
    private NewsTickerItem currentlyShowing;
    private Queue<Item> ItemQueue = new Queue<Item>();

    private void Start()
    {
        rekt = GetComponent<RectTransform>();
    }

    private void Update()
    {
        // At most one new item starts every 20 frames, which is about three a second at 60 fps.
        if (Time.frameCount % 20 != 0) return;
        // An item that is fading out counts as finished, so the next one can start while it is
        // still fading.
        if (currentlyShowing == null || !currentlyShowing.gameObject.activeSelf || currentlyShowing.IsFadingOut)
        {
            if (ItemQueue.Count > 0)
            {
                Item item = ItemQueue.Dequeue();
                currentlyShowing = Instantiate(TickerItemPrefab, MaskContainer);
                currentlyShowing.Load(item, rekt.sizeDelta.x);
                currentlyShowing.transform.localScale = Vector3.one;
            }
        }
    }

    private void OnShowNews(string avatar, string news)
    {
        ItemQueue.Enqueue(new Item(
            CachedResources.LoadAvatar(avatar, true),
            news));
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_show_news", OnShowNews);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_show_news", OnShowNews);
    }

    public struct Item
    {
        public Sprite Avatar;
        public string Text;

        public Item(Sprite avatar, string text)
        {
            Avatar = avatar;
            Text = text;
        }
    }
}
