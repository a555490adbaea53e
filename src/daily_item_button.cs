using UnityEngine;

/// <summary>
/// One daily shop slot: its price and the currency it costs.
/// </summary>
public class daily_item_button : MonoBehaviour
{
    public UILabel price_label;
    public UISprite coin_icon;
    public void setup_daily_item(daily_item item)
    {
        price_label.text = item.price.ToString();
        // coin_type 0 is coins, 1 soul stones and 2 gems.
        if (item.coin_type == 0)
        {
            coin_icon.spriteName = "icon_coin";
        }
        else if (item.coin_type == 1)
        {
            coin_icon.spriteName = "icon_soulstone";
        }
        else
        {
            coin_icon.spriteName = "icon_gem";
        }
    }
}
