using SelteNia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One part's upgrade button of a car panel (engine, turbo, transmission, aero or grip). It shows
/// how many of the part's three upgrades are bought; a click opens the car upgrade menu for it.
/// </summary>
public class CarUpgradeButton : MonoBehaviour, ISelectHandler
{
    /// <summary>
    /// The button last clicked or selected; the car upgrade menu works on it.
    /// </summary>
    public static CarUpgradeButton Current;

    public CarUpgrade.UpgradeType UpgradeType;
    public Image UpgradeImage;

    /// <summary>
    /// Upgrades bought for the part, 0 to 3.
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// The part's three upgrades by level; Upgrade[Level] is the next one to buy.
    /// </summary>
    public CarUpgrade[] Upgrade
    {
        get
        {
            var upgrades = new CarUpgrade[3];
            for (int i = 0; i < upgrades.Length; i++)
            {
                upgrades[i] = new CarUpgrade { TheType = UpgradeType, Level = i };
            }
            return upgrades;
        }
    }

    public CarUpgrade NextUpgrade => new CarUpgrade { TheType = UpgradeType, Level = Level };

    /// <summary>
    /// "Engine 2/3", or "Engine MAXED OUT" once all three are bought.
    /// </summary>
    public string UpgradeLine
    {
        get
        {
            var name = NextUpgrade.UpgradeName;
            return Level > 2 ? name + " MAXED OUT" : string.Format("{0} {1}/3", name, Level + 1);
        }
    }

    Racer racer;
    Button button;

    void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
        }
    }

    public void Load(int level, Racer r)
    {
        Level = level;
        racer = r;
    }

    public void Interactable(bool yes)
    {
        if (button != null)
        {
            button.interactable = yes;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        Current = this;
    }

    void OnClick()
    {
        Current = this;
        if (racer != null)
        {
            Racer.Selected = racer;
        }
        Msg.Trigger("msg.on_switch_menu", "Car Upgrade Menu");
    }
}
