/*
 * Shows either the bloody or the funny logo according to the blood level, both at start and
 * whenever the blood toggle message arrives. The logo being shown takes the hidden one's position
 * and rotation. With blood off, every existing trail renderer is also recoloured with the tarmac
 * gradient.
 */
using UnityEngine;

public class LogoToggler : MonoBehaviour
{
    public GameObject Bloody, Funny;

    void Start()
    {
        UpdateView(ConfigurationState.BloodLevel);
    }

    void UpdateView(int bloodLevel)
    {
        if (bloodLevel > 0)
        {
            SwitchGameObjects(Bloody, Funny);

        }
        else
        {
            SwitchGameObjects(Funny, Bloody);

            foreach (var trail in FindObjectsOfType<TrailRenderer>())
                trail.colorGradient = GraphicsResources.Instance.TarmacTrail;
        }
    }

    void SwitchGameObjects(GameObject a, GameObject b)
    {
        a.SetActive(true);
        a.transform.position = b.transform.position;
        a.transform.rotation = b.transform.rotation;
        b.SetActive(false);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_toggle_blood", new UnityEngine.Events.UnityAction<int>(UpdateView));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_toggle_blood", new UnityEngine.Events.UnityAction<int>(UpdateView));
    }
}
