/*
 * Drives the package selection screen. On entering, it destroys old widgets, lays out package
 * widgets into horizontally paged, vertically scrolled lists, and restores page and scroll
 * positions that OnLeaveScene saved in static fields. The bool scene parameter selects the mode.
 * Rotate mode lists only rotate-mode packages on page 0 and disables paging. Basic mode puts
 * packages without an iap value on page 0 and those with one on page 1. Page callbacks from
 * tk2dUIScrollPage keep arrows, indicators and unlock animations in step with the current page,
 * and clicking a package opens its levels or an unlock popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PriveLio.Diagnostics;

/// <summary>
/// Package scene handler.
/// </summary>
public class PackageSceneHandler : MonoBehaviour, IGameScene, IScrollLevel
{
	#region Behaviors


	[SerializeField]
	private tk2dCamera cam;
	[SerializeField]
	private GameObject curtain;


	// public vars................................................
	public GameObject pageContents0;
	public GameObject pageContents1;
	public tk2dUIScrollPage      pageX;
	public tk2dUIScrollableArea[] pageArea;
	public tk2dUIItem ScrollAreaXAxis;
	public GameObject topMask;
	public GameObject bottomMask;

	public GameObject arrowRight;
	public GameObject arrowLeft;

	public GameObject bottom;
	public GameObject anchorUpper;
	public GameObject clearCurtain;

	public tk2dTextMesh starCount;
	public tk2dTextMesh title1;
	public tk2dSprite[]  pageIcon;

	// private vars......................................................
	private List<PackageWidgetHandler>	widgets = new List<PackageWidgetHandler>();
	private List<ComingWidgetHandler> comingWidgets = new List<ComingWidgetHandler>();

	/// <summary>
	/// widgetInterval is the spacing actually used; it is recomputed from originalwidgetInterval on
	/// every scene entry to fit the space left by the banners.
	/// </summary>
	float originalwidgetInterval = 4.0f;
	float widgetInterval = 4.0f;

	/// <summary>
	/// Set from the scene parameter; chooses which packages are listed and whether paging is
	/// enabled.
	/// </summary>
	bool isRotatePackage = false;
	/// <summary>
	/// Page index whose scroll area ScrollYCallBack reads; updated in OnChangedPage.
	/// </summary>
	int currentPage = 0;

	/// <summary>
	/// Static, so the last basic-mode page and each mode's vertical scroll value survive leaving
	/// and re-entering the scene.
	/// </summary>
	private static int   pageValue = 0;
	private static float rotateYValue = 0;
	private static float basicYValue = 0;
	#endregion

	//...............................................................
	public void DoDataExchange()
	{
	}

	/// <summary>
	/// Can run again while the scene is open, because the unlock popup callback calls it; existing
	/// widgets are therefore destroyed before the lists are rebuilt.
	/// </summary>
	public void OnEnterScene(object param)
    {
		if(Scene.IsPopupOpen("SettingPopup"))
		{
			Scene.ClosePopup("SettingPopup");
		}

		clearCurtain.SetActive(false);

		// The parameter must be a boxed bool; any other value makes this cast throw.
		isRotatePackage = (bool)param;

		// list clear....................................
		foreach (PackageWidgetHandler package in widgets)
		{
			Destroy(package.gameObject);
		}
		widgets.Clear();


		foreach (ComingWidgetHandler comingWidget in comingWidgets)
		{
			Destroy(comingWidget.gameObject);
		}
		comingWidgets.Clear();
		// list clear....................................

		// 하단 광고배너 크기만큼 이동
		BlockBannerAnchor.SetBottomPosition(bottomMask, bottom);

		 //상단 광고배너 크기만큼 이동
		anchorUpper.transform.localPosition = new Vector3(anchorUpper.transform.localPosition.x,BlockBannerAnchor.GetTopPositionY(), anchorUpper.transform.localPosition.z);

		// 광고배너로 인해 TableView에 Clip 영역 변경 시 패키지 목록, 광고배너 사이 간격을 자동 배치
		widgetInterval = BlockBannerAnchor.GetWidgetInterval(topMask, bottomMask, originalwidgetInterval);

		// widgetInterval has to be set before the lists are built, since each widget is placed one
		// interval below the previous one.
		SetStarCount();
		CreatePackageList();
		if(isRotatePackage)
		{
			arrowRight.SetActive(false);
			arrowLeft.SetActive(false);

			for(int index = 0; index < pageIcon.Length; ++index)
			{
				pageIcon[index].gameObject.SetActive(false);
			}

			// Rotate mode has only page 0 content, so horizontal scrolling is turned off and the
			// view is snapped to page 0.
			pageX.GetComponent<tk2dUIScrollableArea>().enabled = false;
			pageX.ChangePage(0, false, 0.5f);
			title1.text = "Rotate";

			pageArea[0].Value = rotateYValue;
		}
		else
		{
			// Basic mode also builds page 1 and returns to the page saved in pageValue.
			CreateMorePackageList();
			SetUnLockAnimation();
			pageX.GetComponent<tk2dUIScrollableArea>().enabled = true;
			pageX.ChangePage(pageValue, false, 0.5f);
			title1.text = "Basic";

			pageArea[0].Value = basicYValue;
		}

		SetArrow();
		SetPage();
		title1.Commit();

		// The review prompt runs at most once, because the coroutine clears the flag and saves
		// isReviewed before queuing the popup.
		if(Director.isShowReviewPopup && !DataContainer.Data.userdata.record.isReviewed)
		{
			StartCoroutine(coHavingFunPopup());
		}
	}
	
	public void OnLeaveScene()
    {
		if(isRotatePackage)
		{
			// Saves only page 0's vertical scroll, into the slot for the current mode, for
			// restoring on the next entry.
			rotateYValue = pageArea[0].Value;
		}
		else
		{
			basicYValue = pageArea[0].Value;
		}
	}

	public void OnChangedPage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex)
	{
		Debugger.Assert(scrollPage != null, "PackageSceneHandler OnChangedPage");
		Debugger.Assert(page != null, "PackageSceneHandler OnChangedPage");

		SetArrow();
		SetPage();
		SetUnLockAnimation();

		// currentPage is set before ScrollYCallBack, which indexes pageArea with it.
		currentPage = pageIndex;

		ScrollYCallBack();
	}

	public void OnUpdatePage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex)
	{
		Debugger.Assert(scrollPage != null, "PackageSceneHandler OnUpdatePage");
		Debugger.Assert(page != null, "PackageSceneHandler OnUpdatePage");

		// Clamps the updated page's vertical scroll value into the range 0 to 1.
		if (pageArea[pageIndex].Value <= 0)
        {
            pageArea[pageIndex].Value = 0;
        }
        else if (pageArea[pageIndex].Value >= 1)
        {
			pageArea[pageIndex].Value = 1;
        }
	}

	//.....
	public void OnUpdateLevel(tk2dUIScrollPage scrollPage, GameObject level, int pageIndex, int levelIndex, out bool enable)
    {
		Debugger.Assert(scrollPage != null, "PackageSceneHandler OnUpdateLevel");
		Debugger.Assert(level != null, "PackageSceneHandler OnUpdateLevel");

		// The out value is always false.
		enable = false;
    }
	
	IEnumerator coHavingFunPopup()
	{
		// The curtain stays up for two seconds before the popup is queued.
		clearCurtain.SetActive(true);
		yield return new WaitForSeconds(2.0f);
		clearCurtain.SetActive(false);

		Director.isShowReviewPopup = false;
		DataContainer.Data.userdata.record.isReviewed = true;
		DataContainer.Data.userdata.SaveContext();
		Scene.QueuePopup("HavingFunPopup", null, delegate(object rateType) 
		{
			// LOVE leads to the rate popup and NOTREALLY to the feedback popup; any other answer
			// queues nothing further.
			if ((RateType)rateType == RateType.LOVE)
			{
				 Scene.QueuePopup("RatePopup", null, delegate(object close)
				{

				});
			}
			else if((RateType)rateType == RateType.NOTREALLY)
			{
				Scene.QueuePopup("FeedbackPopup", null, delegate(object close)
				{
				
				});
			}
		});
	}

	//...............................................................
	private bool CreatePackageList()
	{
		
		// Widgets start 2 units below the top mask, in scene-local space, at z=-1, and each next
		// one is widgetInterval lower. With the mask at y=5 and an interval of 4 they land at 3,
		// -1 and -5.
		Vector3 startPosition = Vector3.zero;
		Vector3 localTopmaskPosition = Scene.CurrentScene().transform.InverseTransformPoint(topMask.transform.position);

		startPosition.y = localTopmaskPosition.y;
		startPosition.z = -1f;

		startPosition.y -= (2.0f);

		List<PackageWidgetHandler> tempPackages = new List<PackageWidgetHandler>();
		for (int index = 0; index < DataContainer.Data.packages.Length; index++)
		{
			// A package is skipped if it belongs to a later update than this build, is daily, has
			// an iap value, or does not match the current rotate mode.
			if(SingletonMonoBehaviour<PlannerBuild>.Instance.updateNumber < DataContainer.Data.packages[index].updateNumber)
			{
				continue;
			}

			if(DataContainer.Data.packages[index].isDaily)
			{
				continue;
			}

			if(!string.IsNullOrEmpty(DataContainer.Data.packages[index].iap))
			{
				continue;
			}
			
			if(isRotatePackage)
			{
				if(!DataContainer.Data.packages[index].isRotateMode)
				{
					continue;
				}
			}
			else
			{
				if(DataContainer.Data.packages[index].isRotateMode)
				{
					continue;
				}
			}


			PackageWidgetHandler package = Widget.Create<PackageWidgetHandler>();
			package.transform.parent = pageContents0.transform;
            package.transform.localPosition = startPosition;
			startPosition.y -= widgetInterval;
			package.transform.localScale = Vector3.one;
			package.gameObject.name =string.Format ("{0:D3}.{1}", index, package.gameObject.name); 
			package.SetData(DataContainer.Data.packages[index]);

			widgets.Add(package);
			tempPackages.Add(package);
		}

		GameObject container = pageContents0.gameObject;
		// The bounds start as a zero-size box at the container's position and grow to cover every
		// widget's renderer. Then 1.5 is added, so with no widgets the content length is just 1.5.
		Bounds bounds = new Bounds(container.transform.position, Vector3.zero);
		for (int index = 0; index < tempPackages.Count; index++)
		{
			bounds.Encapsulate(tempPackages[index].GetComponent<Renderer>().bounds);
		}

		pageArea[0].ContentLength = bounds.size.y + 1.5f;
		// The visible length adds the absolute y values of both masks; for example, top at 5 and
		// bottom at -6 give 11.
		pageArea[0].VisibleAreaLength = Mathf.Abs(localTopmaskPosition.y) + Mathf.Abs(bottomMask.transform.localPosition.y);

		return true;
	}


	/// <summary>
	/// Same layout as CreatePackageList, but for page 1. It keeps only packages that have an iap
	/// value and are not rotate-mode, and sizes pageArea[1].
	/// </summary>
	private bool CreateMorePackageList()
	{
		Vector3 startPosition = Vector3.zero;
		Vector3 localTopmaskPosition = Scene.CurrentScene().transform.InverseTransformPoint(topMask.transform.position);

		startPosition.y = localTopmaskPosition.y;
		startPosition.z = -1f;

		startPosition.y -= (2.0f);

		List<PackageWidgetHandler> tempPackages = new List<PackageWidgetHandler>();
		for (int index = 0; index < DataContainer.Data.packages.Length; index++)
		{

			if(SingletonMonoBehaviour<PlannerBuild>.Instance.updateNumber < DataContainer.Data.packages[index].updateNumber)
			{
				continue;
			}

			if(DataContainer.Data.packages[index].isDaily)
			{
				continue;
			}

			if(string.IsNullOrEmpty(DataContainer.Data.packages[index].iap))
			{
				continue;
			}
			
			if(DataContainer.Data.packages[index].isRotateMode)
			{
				continue;
			}

			PackageWidgetHandler package = Widget.Create<PackageWidgetHandler>();
			package.transform.parent = pageContents1.transform;
			package.transform.localPosition = startPosition;
			startPosition.y -= widgetInterval;
			package.transform.localScale = Vector3.one;
			package.gameObject.name =string.Format ("{0:D3}.{1}", index, package.gameObject.name); 
			package.SetData(DataContainer.Data.packages[index]);

			widgets.Add(package);
			tempPackages.Add(package);
		}

		GameObject container = pageContents1.gameObject;
		Bounds bounds = new Bounds(container.transform.position, Vector3.zero);
		for (int index = 0; index < tempPackages.Count; index++)
		{
			bounds.Encapsulate(tempPackages[index].GetComponent<Renderer>().bounds);
		}

		pageArea[1].ContentLength = bounds.size.y + 1.5f;
		pageArea[1].VisibleAreaLength = Mathf.Abs(localTopmaskPosition.y) + Mathf.Abs(bottomMask.transform.localPosition.y);

		return true;
	}

	private void SetStarCount()
	{
		// Concatenating with string.Empty turns the star count into text.
		starCount.text = string.Empty + DataContainer.Data.StarCount();
		starCount.Commit();
	}

	private void OnClick_Form_back()
	{
		BMSoundHelper.Play("se_btnclick",false);
		Scene.ChangeTo ("IntroScene");
	}

    private void OnClickRight()
	{
		BMSoundHelper.Play("se_btnclick",false);
		pageX.GoToNextPage ();
	}

    private void OnClickLeft()
	{
		BMSoundHelper.Play("se_btnclick",false);
		pageX.GoToPrevPage ();
	}
	
	private void SetArrow()
	{
		if(isRotatePackage)
		{
			arrowRight.SetActive(false);
			arrowLeft.SetActive(false);
		}
		else
		{
			// Written for two pages: page 0 shows only the right arrow, and any other page shows
			// only the left one.
			if(pageX.PageIndex == 0)
			{
				arrowRight.SetActive(true);
				arrowLeft.SetActive(false);
			}
			else
			{
				arrowRight.SetActive(false);
				arrowLeft.SetActive(true);
			}
		}
	}


	private void SetPage()
	{
		if(isRotatePackage)
		{
			for(int index = 0; index < pageIcon.Length; ++index)
			{
				pageIcon[index].gameObject.SetActive(false);
			}
		}
		else
		{
			// Lights the indicator whose position matches the current page.
			for(int index = 0; index < pageIcon.Length; ++index)
			{		
				pageIcon[index].gameObject.SetActive(true);

				if(pageX.PageIndex == index)
				{
					pageIcon[index].spriteName = "indicator_on";
				}	
				else
				{
					pageIcon[index].spriteName = "indicator_off";	
				}
			}

			if(!isRotatePackage)
			{
				// Remembers the basic-mode page so the next entry returns to it.
				pageValue = pageX.PageIndex;
			}
		}
	}

	

	public void OnClick_package(PackageWidgetHandler package)
	{
		Debugger.Assert( 
			package != null && package.data != null,
			"PackageSceneHandler OnClick_package"
		);

		BMSoundHelper.Play("se_btnclick",false);
		
		// set data......
		DataContainer.Data.currentPackage = (package == null) ? DataContainer.Data.packages[0] : package.data;

		if(DataContainer.Data.currentPackage.record.isLocked)
		{
			// 언락 팝업
			if(DataContainer.Data.currentPackage.iap != null)
			{
				// After the unlock popup closes, the screen is rebuilt in the same mode, so
				// widgets are recreated from current data. A locked package with a null iap value
				// gets no popup.
				Scene.QueuePopup("IapUnLockPackagePopup", null, delegate(object isOK) 
				{
					OnEnterScene(isRotatePackage);
				});
			}
		}
		else
		{
	        // Unlocked packages open the level scene with currentPackage already set.
	        Scene.ChangeTo ("LevelScene");
		}
	}

	//..................
	private void OnEscape()
	{
		Scene.ChangeTo("IntroScene");
	}

    private void ScrollYCallBack()
    {
        bool bTopArea       = true;
        bool bBottomArea    = true;
        // Scroll values under 0.025 clear bTopArea and values over 0.975 clear bBottomArea;
        // content shorter than the visible area also clears bBottomArea.
        if (pageArea[currentPage].Value < 0.025f)
        {
            bTopArea = false;
        }
        else if (pageArea[currentPage].Value > 0.975f)
        {
            bBottomArea = false;
        }         

		if (pageArea[currentPage].ContentLength < pageArea[currentPage].VisibleAreaLength) 
		{
			bBottomArea = false;
		}
    }

	private void SetUnLockAnimation()
	{
		// Runs only while page 1 is shown, and then calls UnLockAnimation on every widget from
		// both lists.
		if(pageX.PageIndex == 1)
		{
			for (int index = 0; index < widgets.Count; index++)
			{
				widgets[index].UnLockAnimation();
			}
		}
	}
}
