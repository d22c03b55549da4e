/*
 * Marks quests cleared in response to game events and formats their progress. Each event method
 * scans DataContainer<Data.Root>.Data.quests for entries with a matching successmethod and skips
 * quests whose updateNumber is above PlannerBuild.Instance.updateNumber. On success it sets
 * record.isClear, calls SaveContext, queues a QuestNoticeOverlay with the quest index, raises
 * onChangeQuest and, except in Quest itself, calls Quest so count-based goals can advance.
 * Tutorial, TouchQuest, both purchase methods, Clear and PackageClear stop at their first matching
 * quest, while Move, Crown and Quest test every matching quest against a count read once.
 * QuestMigration applies the cumulative checks to one quest without notices.
 */
using UnityEngine;
using System;

public static class QuestReporter{
	/// <summary>
	/// Raised once per quest cleared by the event methods, so one call to Move, Crown or Quest can
	/// raise it several times; QuestMigration never raises it. It is null when nothing is
	/// subscribed, hence the check before each call.
	/// </summary>
	public static Action onChangeQuest;
	public static void Tutorial(){
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			// Quests tagged with a later updateNumber than the running build are ignored, e.g. a
			// quest with 5 is skipped while the build reports 4.
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("tutorial")) {
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					// The clear is saved before the notice is queued and listeners are told, so a
					// listener reading this quest already sees isClear true.
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});
										
					if(onChangeQuest!=null)
						onChangeQuest();

					// Re-evaluated after the event so that a quest counting cleared quests can
					// complete with this clear included; Quest does not call itself, so this does
					// not recurse.
					Quest();
					
				}
				// Reached for the first tutorial quest whether or not it was already cleared, so
				// later tutorial quests in the array are never examined here.
				break;
			}
		}
	}		
	public static void TouchQuest(){
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("touchquest")) {
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});
					
					if(onChangeQuest!=null)
						onChangeQuest();
					
					Quest();
				}
				break;
			}
		}
	}
	public static void PurchaseCoin(){
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			// Both purchase handlers match on successmethod purchase and tell quests apart by
			// cleartarget, so a blockcoin purchase never clears an adfree quest and the reverse.
			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("purchase")&&
				DataContainer<Data.Root>.Data.quests[i].cleartarget.Equals("blockcoin")) {
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();

					Quest();
				}
				break;
			}
		}
	}
	public static void PurchaseaAdfree(){
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("purchase")&&
				DataContainer<Data.Root>.Data.quests[i].cleartarget.Equals("adfree")) {
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();

					Quest();
				}
				break;
			}
		}
	}
	public static void Clear(){
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("clear")) {

				// cleartarget holds a package name and a level number separated by a comma, and
				// the number is one above currentLevel.num, e.g. "A,3" matches while
				// currentLevel.num is 2. Both fields must be present. Non-matching entries
				// continue, so the break below is reached only by the quest for the current level.
				string[] data = DataContainer<Data.Root>.Data.quests[i].cleartarget.Split(',');
				if(data[0]!=DataContainer<Data.Root>.Data.currentPackage.name) continue;
				if(Convert.ToInt32(data[1])!=(DataContainer<Data.Root>.Data.currentLevel.num+1)) continue;

				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();

					Quest();
				}
				break;
			}
		}
	}
	public static void PackageClear(){
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("packageclear")) {
				
				// Only the text before the first comma is compared with the current package name;
				// any further fields are not read.
				string[] data = DataContainer<Data.Root>.Data.quests[i].cleartarget.Split(',');
				if(data[0]!=DataContainer<Data.Root>.Data.currentPackage.name) continue;

				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();

					Quest();
				}
				break;
			}
		}
	}
	public static void Move(){
		// Read once, so the same count is tested against every move quest in this pass.
		int moveCount = DataContainer<Data.Root>.Data.userdata.record.allMoveCount;
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("move")) {

				string[] data = DataContainer<Data.Root>.Data.quests[i].cleartarget.Split(',');

				// The threshold comes from the first cleartarget field, e.g. "100" clears once
				// allMoveCount reaches 100. With no break, one call can clear several move quests
				// whose thresholds are already met.
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear && moveCount>=Convert.ToInt32(data[0])) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();

					Quest();
				}

			}
		}
	}

	public static void Crown(){
		// PackageClearCount is read once and compared to each crown quest's first cleartarget
		// field, the same way Move uses its count.
		int crownCount = DataContainer<Data.Root>.Data.PackageClearCount();
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("crown")) {

				string[] data = DataContainer<Data.Root>.Data.quests[i].cleartarget.Split(',');
				
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear && crownCount>=Convert.ToInt32(data[0])) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();

					Quest();
				}
				
			}
		}
	}

	public static void Quest(){
		// Taken once before the loop and not refreshed after a clear made here. For example, with
		// a count of 3 and goals 3 and 4, only the goal of 3 is met in this pass, and the other is
		// tested again on a later call.
		int clearCount = DataContainer<Data.Root>.Data.QuestClearCount();
		for (int i = 0; i < DataContainer<Data.Root>.Data.quests.Length; ++i) {
			if (DataContainer<Data.Root>.Data.quests[i].updateNumber > PlannerBuild.Instance.updateNumber)
				continue;

			if (DataContainer<Data.Root>.Data.quests[i].successmethod.Equals ("quest")) {
				
				string[] data = DataContainer<Data.Root>.Data.quests[i].cleartarget.Split(',');
				
				if (!DataContainer<Data.Root>.Data.quests[i].record.isClear && clearCount>=Convert.ToInt32(data[0])) {
					DataContainer<Data.Root>.Data.quests[i].record.isClear = true;
					DataContainer<Data.Root>.Data.quests[i].SaveContext();
					
					OverlayQue.Add ("QuestNoticeOverlay", new object[]{"Quest", i});

					if(onChangeQuest!=null)
						onChangeQuest();
				}
				
			}
		}
	}
	/// <summary>
	/// Builds a "done/total" progress string. A cleared quest shows its target on both sides
	/// whatever the live count: a cleared move quest with cleartarget 500 reads "500/500", and an
	/// uncleared one at 320 moves reads "320/500". Event-style quests read "1/1" or "0/1".
	/// </summary>
	public static string QuestSuccessRate(Data.Quest quest){
		if (quest.successmethod.Equals ("packageclear")) {

			// The whole cleartarget must equal a package name; with no match FindIndex returns -1
			// and the indexing below throws. PackageClear compares only the text before the first
			// comma.
			int index = Array.FindIndex( DataContainer<Data.Root>.Data.packages, item => item.name.Equals(quest.cleartarget));
			Data.Package package = DataContainer<Data.Root>.Data.packages[index];
			if (quest.record.isClear) {
				return string.Format ("{0}/{1}", package.levels.Length, package.levels.Length);
			} else {
				return string.Format ("{0}/{1}", package.ClearCount (-1), package.levels.Length);
			}

		} else if (quest.successmethod.Equals ("quest")) {
			if (quest.record.isClear) {
				// For quest, crown and move types the cleartarget text is printed as the target
				// without parsing.
				return string.Format ("{0}/{1}", quest.cleartarget, quest.cleartarget);
			} else {
				return string.Format ("{0}/{1}", DataContainer<Data.Root>.Data.QuestClearCount(), quest.cleartarget);
			}
		} else if (quest.successmethod.Equals ("crown")) {
			if (quest.record.isClear) {
				return string.Format ("{0}/{1}", quest.cleartarget, quest.cleartarget);
			} else {
				return string.Format ("{0}/{1}", DataContainer<Data.Root>.Data.PackageClearCount(), quest.cleartarget);
			}
		} else if (quest.successmethod.Equals ("move")) {
			if (quest.record.isClear) {
				return string.Format ("{0}/{1}", quest.cleartarget, quest.cleartarget);
			} else {
				return string.Format ("{0}/{1}", DataContainer<Data.Root>.Data.userdata.record.allMoveCount, quest.cleartarget);
			}
		} else
			return quest.record.isClear ? "1/1" : "0/1";
	}

	/// <summary>
	/// Re-checks one quest against current totals, without the updateNumber filter, overlay,
	/// onChangeQuest or Quest call that the event methods perform. The checks are separate ifs
	/// keyed on distinct successmethod values, so at most one applies. A quest that is already
	/// clear is set and saved again when its condition holds.
	/// </summary>
	public static void QuestMigration(Data.Quest quest){
		if (quest.successmethod.Equals ("packageclear")) {

			int index = Array.FindIndex( DataContainer<Data.Root>.Data.packages, item => item.name.Equals(quest.cleartarget));
			Data.Package package = DataContainer<Data.Root>.Data.packages[index];
			if (package.ClearCount (-1) >= package.levels.Length) {
				quest.record.isClear = true;
				quest.SaveContext();
			}
		}

		// Unlike the event methods, this passes the whole cleartarget to Convert.ToInt32, so here
		// it must be a bare number.
		if (quest.successmethod.Equals ("quest") 
		    && DataContainer<Data.Root>.Data.QuestClearCount() >= Convert.ToInt32(quest.cleartarget)) {

			quest.record.isClear = true;
			quest.SaveContext();
		}

		if (quest.successmethod.Equals ("crown")
		    && DataContainer<Data.Root>.Data.PackageClearCount() >= Convert.ToInt32(quest.cleartarget)) {
			
			quest.record.isClear = true;
			quest.SaveContext();
		}
		if (quest.successmethod.Equals ("move")
		    && DataContainer<Data.Root>.Data.userdata.record.allMoveCount>=Convert.ToInt32(quest.cleartarget)) {
			
			quest.record.isClear = true;
			quest.SaveContext();
		}
	}

}
