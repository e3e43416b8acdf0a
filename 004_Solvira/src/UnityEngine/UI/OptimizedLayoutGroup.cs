/*
 * Rebuilds a UI element's layout on demand by adding layout components briefly and then removing
 * them. OnEnable refreshes at once and again at end of frame. LateUpdate refreshes whenever a
 * snapshot of the children's instance IDs and active states stops matching. Each refresh is one
 * coroutine: it takes the snapshot, replaces the ContentSizeFitter (and any subclass layout
 * component), asks the nearest ancestor group to refresh, then removes the components at end of
 * frame. Subclasses plug in their own component through the two virtual hooks.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public abstract class OptimizedLayoutGroup : MonoBehaviour
	{
		[Header("Content Size Fitter")]
		public ContentSizeFitter.FitMode horizontalFit;
		public ContentSizeFitter.FitMode verticalFit = ContentSizeFitter.FitMode.PreferredSize;

		[Header("Modification Detection")]
		public bool childCountChanged = true;
		public bool childIDChanged = true;
		public bool childActivationStateChanged = true;
		public bool callParentsOnRefresh = true;

		/// <summary>
		/// Snapshot of each child in sibling order as (instance ID, activeSelf); NeedARefresh
		/// compares the live children against it.
		/// </summary>
		protected List<KeyValuePair<int, bool>> childIDAndActivations = new List<KeyValuePair<int, bool>>();
		/// <summary>
		/// Non-null only while a _Refresh run is between its start and its end-of-frame step.
		/// </summary>
		protected Coroutine runningCoroutine;
		protected ContentSizeFitter contentSizeFitter;



		protected virtual void OnEnable()
		{
			// Unity also runs Start by itself on the first enable; Refresh stops any earlier run,
			// so overlapping calls collapse into the latest one.
			StartCoroutine(Start());
		}

		protected IEnumerator Start()
		{
			Refresh();
			yield return new WaitForEndOfFrame();
			Refresh();
		}

		protected void LateUpdate()
		{
			if (NeedARefresh())
				Refresh();
		}

		protected virtual bool NeedARefresh()
		{
			// With this flag off, children appended past the snapshot go unseen, because the loops
			// below only walk recorded entries. For example, with 3 recorded and 2 present, i = 2
			// fails the bounds check and returns true.
			if (childCountChanged && childIDAndActivations.Count != transform.childCount)
				return true;

			if (childIDChanged && childActivationStateChanged)
			{
				for (int i = 0; i < childIDAndActivations.Count; ++i)
				{
					if (i >= transform.childCount || childIDAndActivations[i].Key != transform.GetChild(i).gameObject.GetInstanceID() || childIDAndActivations[i].Value != transform.GetChild(i).gameObject.activeSelf)
						return true;
				}
			}
			else
			{
				if (childIDChanged)
				{
					for (int i = 0; i < childIDAndActivations.Count; ++i)
					{
						if (i >= transform.childCount || childIDAndActivations[i].Key != transform.GetChild(i).gameObject.GetInstanceID())
							return true;
					}
				}

				if (childActivationStateChanged)
				{
					for (int i = 0; i < childIDAndActivations.Count; ++i)
					{
						if (i >= transform.childCount || childIDAndActivations[i].Value != transform.GetChild(i).gameObject.activeSelf)
							return true;
					}
				}
			}

			return false;
		}

		public void Refresh()
		{
			// StartCoroutine cannot run on an inactive object, so an inactive group skips the
			// refresh and keeps its old snapshot.
			if (gameObject.activeInHierarchy)
			{
				// Stopping also removes the components the interrupted run added, so they never
				// outlive it.
				if (runningCoroutine != null)
					StopRefreshCoroutine();

				runningCoroutine = StartCoroutine(_Refresh());
			}
		}

		protected IEnumerator _Refresh()
		{
			Canvas.ForceUpdateCanvases();
			childIDAndActivations.Clear();
			for (int i = 0; i < transform.childCount; ++i)
				childIDAndActivations.Add(new KeyValuePair<int, bool>(transform.GetChild(i).gameObject.GetInstanceID(), transform.GetChild(i).gameObject.activeSelf));

			// The call is virtual, so subclass components are removed here as well, and the add
			// step starts from an object without them.
			_Refresh_Destructions();
			_Refresh_Instanciations();

			// Ancestors are refreshed once after the components are added and again after they are
			// removed.
			_RefreshParents();

			// The components stay until the end of this frame, so layout has one frame to run with
			// them before they are destroyed below.
			yield return new WaitForEndOfFrame();

			_Refresh_Destructions();
			_RefreshParents();

			runningCoroutine = null;
		}

		protected virtual void _RefreshParents()
		{
			if (callParentsOnRefresh && transform.parent != null)
			{
				// The search starts at the parent, so this group never finds itself. Each
				// ancestor's own refresh repeats this step upward, so one change reaches every
				// enclosing group.
				OptimizedLayoutGroup ancestor = transform.parent.GetComponentInParent<OptimizedLayoutGroup>();
				if (ancestor)
					ancestor.Refresh();
			}
		}

		protected virtual void _Refresh_Instanciations()
		{
			childIDAndActivations.Clear();
			for (int i = 0; i < transform.childCount; ++i)
				childIDAndActivations.Add(new KeyValuePair<int, bool>(transform.GetChild(i).gameObject.GetInstanceID(), transform.GetChild(i).gameObject.activeSelf));

			contentSizeFitter = gameObject.AddComponent<ContentSizeFitter>();
			contentSizeFitter.horizontalFit = horizontalFit;
			contentSizeFitter.verticalFit = verticalFit;
		}

		protected virtual void _Refresh_Destructions()
		{
			// Falls back to any ContentSizeFitter already on the object, so one placed there by
			// other means is removed too. DestroyImmediate removes it at once rather than at end
			// of frame.
			if (!contentSizeFitter)
				contentSizeFitter = GetComponent<ContentSizeFitter>();
			if (contentSizeFitter)
				Object.DestroyImmediate(contentSizeFitter);
		}

		protected void StopRefreshCoroutine()
		{
			if (runningCoroutine != null)
				StopCoroutine(runningCoroutine);
			_Refresh_Destructions();
		}
	}
}
