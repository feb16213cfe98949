/*
 * Lists campaign racers, either for the current week or for the whole season, as prefab rows built
 * over several frames. Refresh turns on the layout components and starts the coroutine. Start must
 * have run first, because it finds those components. The coroutine skips the rebuild if the same
 * view is already built and force is false. Otherwise it removes old rows one per frame, sorts,
 * adds one row per frame, and turns the layout off again. cb is called on every path, so it must
 * not be null.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class SeasonRacerList : MonoBehaviour {
	public bool ShowWeek = true;
	public Transform Container;
	public SeasonWeekRacerListItem SeasonWeekRacerListItemPrefab;
	public SeasonRacerListItem SeasonRacerListItemPrefab;
	public GameObject ShowWeekHeader;
	public GameObject ShowSeasonHeader;
	bool isShowingWeek;
	bool isInitialized;
	public VerticalLayoutGroup layoutGroup = null;
	public ContentSizeFitter fitter = null;

	void Start() {
		layoutGroup = GetComponentInChildren<VerticalLayoutGroup>();
		fitter = GetComponentInChildren<ContentSizeFitter>();
	}

	public void Refresh(bool force, System.Action cb) {
		ShowWeekHeader.SetActive(ShowWeek);
		ShowSeasonHeader.SetActive(!ShowWeek);
		fitter.enabled = true;
		layoutGroup.enabled = true;
		StartCoroutine(AddRacers(force, cb));
	}

	IEnumerator DisableLayoutGroup() {
		// After a short wait the layout components are switched off, leaving the rows where the
		// last layout pass put them.
		yield return new WaitForSeconds(0.05f);
		fitter.enabled = false;
		layoutGroup.enabled = false;
	}

	IEnumerator AddRacers(bool force, System.Action cb) {
		if (!force && isInitialized && ShowWeek == isShowingWeek) {
			cb();
			yield break;
		}
		yield return Cleanup();
		Racer[] racers;
		if (ShowWeek) {
			isShowingWeek = true;
			// The week view sorts by current points, highest first. Ties go to lower total points,
			// then by name.
			racers = Campaign.Current.Racers.OrderByDescending(r => r.PointsCurrent)
				.ThenBy(r => r.PointsTotal)
				.ThenBy(r => r.Name)
				.ToArray();
		} else {
			isShowingWeek = false;
			racers = Campaign.Current.Racers.OrderByDescending(r => r.PointsTotal)
				.ThenBy(r => r.Name)
				.ToArray();
		}
		for (var i = 0; i < Campaign.Current.RacerCount; i++) {
			// Yields before each row, so one row is created per frame.
			yield return null;
			var r = racers[i];
			ILoadableRacerListItem item;
			if (ShowWeek) {
				item = Instantiate(SeasonWeekRacerListItemPrefab);
			} else {
				item = Instantiate(SeasonRacerListItemPrefab);
			}
			item.SetParent(Container);
			// The third argument is true only for the season view.
			item.Load(r, i, !ShowWeek);
		}
		isInitialized = true;
		yield return DisableLayoutGroup();
		cb();
	}

	IEnumerator Cleanup() {
		foreach (var li in Container.GetComponentsInChildren<SeasonWeekRacerListItem>()) {
			Destroy(li.gameObject);
			yield return null;
		}
		foreach (var li in Container.GetComponentsInChildren<SeasonRacerListItem>()) {
			Destroy(li.gameObject);
			yield return null;
		}
	}
}
