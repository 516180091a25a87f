/*
 * Shows one portrait per team member by cloning a hidden template, and refreshes each portrait's
 * alert mark and contents every frame. It also turns UI raycast hits into selection of a team
 * member. AddHuman and RemoveHuman keep the list of portrait, clone and member entries in step
 * with the team, and that list's order is the index used for double-click detection. A click
 * selects the member and switches to people mode. A second click on the same portrait within half
 * a second pans the main camera to that member.
 */
using ProceduralToolkit;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
class HumanIconInfo {
	public PortraitPanel icon;
	public GameObject go;
	public HumanAI human;

	public HumanIconInfo(PortraitPanel icon, GameObject go, HumanAI human) {
		this.icon = icon;
		this.human = human;
		this.go = go;
	}
}
public class TeamPanel : MonoBehaviour {
	
	public HumanManager teamManager;
	public PortraitPanel template;
	
	private List<HumanIconInfo> iconInfos = new List<HumanIconInfo>();

	private int lastClickIndex;
	private float lastClickTimeUnscaled;

	private void Start() {
		template.gameObject.SetActive(false);
		GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
	}

	private void Update() {
		foreach (HumanIconInfo item in iconInfos) {
			// The exclamation mark is shown while the member has an effect flagged as deadly.
			var showAlert = item.human.effectSet.HasDeadlyEffect();
			item.icon.transform.Find("exclamationMark").gameObject.SetActive(showAlert);
		}

		foreach (HumanIconInfo item in iconInfos) {
			item.icon.UpdateUI(false);
		}
	}

	public void AddHuman(HumanAI human, RenderTexture testRenderTexture) {
		GameObject portraitGO = Instantiate(template.gameObject);
        portraitGO.transform.SetParent(transform, false);
        portraitGO.GetComponent<PortraitPanel>().portrait.texture = testRenderTexture;
		var portraitPanel = portraitGO.GetComponent<PortraitPanel>();
		portraitPanel.SetHuman(human);
		portraitGO.SetActive(true);
		iconInfos.Add(new HumanIconInfo(portraitPanel, portraitGO, human));
	}

	public void RemoveHuman(HumanAI human) {
		var iconInfo = iconInfos.Find(p => p.human == human);
		if (iconInfo == null)
			return;
		Destroy(iconInfo.go);
		iconInfos.Remove(iconInfo);
	}

	/// <summary>
	/// Returns true at the first hit that belongs to a listed portrait. Hits on unrelated objects,
	/// or on portraits that are not in the list, are skipped.
	/// </summary>
	public bool CheckMouseClickHitResults(List<UnityEngine.EventSystems.RaycastResult> results) {
		foreach (UnityEngine.EventSystems.RaycastResult result in results) {
			Transform objectHit = result.gameObject.transform;
			// Traverse hierarchy until we either get a portrait panel or no parent
			PortraitPanel panel = objectHit.gameObject.GetComponent<PortraitPanel>();
			while (panel == null && objectHit != null) {
				objectHit = objectHit.parent;
				if (objectHit == null)
					break;
				panel = objectHit.gameObject.GetComponent<PortraitPanel>();
			}
			if (panel == null)
				continue;
			int i = 0;
			foreach (HumanIconInfo item in iconInfos) {
				if (item.icon == panel) {
					UIAudioSource.PlayAudioClip(UISound.HumanSelect);
					teamManager.SwitchActiveHuman(item.human, false);
					GameState.Instance.gameMode = GameMode.People;

					// Uses unscaled time so double-clicks still register while the game is paused
					// or slowed. A slower second click just restarts the timing.
					if (lastClickIndex == i &&
					    Time.unscaledTime - lastClickTimeUnscaled < 0.5f) {
						Camera.main.GetComponent<CameraMovement>().PanToPosition(item.human.GetPosition());
					} else {
						lastClickIndex = i;
						lastClickTimeUnscaled = Time.unscaledTime;
					}

					return true;
				}
				i++;
			}
		}
		return false;
	}

	public PortraitPanel GetHumanPortraitPanel(HumanAI human) {
		foreach (HumanIconInfo item in iconInfos) {
			if (item.human == human) {
				return item.icon;
			}
		}
		return null;
	}
}
