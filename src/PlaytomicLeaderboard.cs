/*
 * Saves and restores the player's progress as one entry in a Playtomic leaderboard table named
 * after the app id plus "_info". The entry is identified by the Facebook user id kept in
 * PlayerPrefs. SaveInfo flattens quest flags, non-consumable purchases and package states into
 * comma-separated strings in the entry's fields. SyncInfo lists the entry and hands the results to
 * LoadQuestData, LoadPurchasedInfo and LoadPackageData, which parse those same strings from the
 * first entry back into the local records. Every network-facing method first requires a current
 * access token with a user id and otherwise reports failure, or null, at once.
 */
using UnityEngine;
using Facebook.Unity;
using System;
using System.Collections.Generic;

public class PlaytomicLeaderboard : SingletonMonoBehaviour<PlaytomicLeaderboard>
{
    bool isProcessing = false;

    public void SaveInfo( System.Action<SYNC_MESSAGE> callback = null )
    {
        // Without a token the save fails immediately, before any data is built.
        if (AccessToken.CurrentAccessToken == null || string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId))
        {
            if( callback != null ) { callback( SYNC_MESSAGE.SAVEFAIL ); }
            return;
        }
        // 테이블 구성
        string table = string.Format("{0}{1}", PriveLio.Context.BMPlatform.appID, "_info");

        Data.Quest[] quests = DataContainer<Data.Root>.Data.quests;

        string _questData = null;

        // Each quest becomes one number from 0 to 15: clear adds 8, reward received 4, clear
        // animation 2, new 1, so a cleared and rewarded quest gives 12.
        for( int index = 0 ; index < quests.Length ; ++index )
        {
            int bits = 0;

            // 완료 여부
            bits += (quests[index].record.isClear) ? 1 << 3 : 0;

            // 보상 수령 여부
            bits += (quests[index].record.isRecive) ? 1 << 2 : 0;

            // 모두 플레이 함
            bits += (quests[index].record.isClearAnimation) ? 1 << 1 : 0;

            // 새 퀘스트 여부
            bits += (quests[index].record.isNew) ? 1 << 0 : 0;

            // Values are joined with commas in quest order, so the position in the list identifies
            // the quest on load.
            if( !string.IsNullOrEmpty( _questData ) )
                _questData = string.Format("{0},{1}",  _questData, bits );
            else
                _questData = string.Format("{0}",  bits );
        }

        string _purchased = string.Empty;
        // Only non-consumable items are kept, and each id is followed by a comma, as in "a,b,";
        // LoadPurchasedInfo relies on that trailing comma.
        for( int ix = 0 ; ix < PriveLio.Wallet.inventory.Count ; ++ix )
        {
            if(PriveLio.Wallet.inventory[ix] != null && PriveLio.Wallet.inventory[ix].consumable == false)
            {
                _purchased = string.Format("{0}{1},", _purchased, PriveLio.Wallet.inventory[ix].id);
            }
        }

        // Package 정보들...
        Data.Package[] packages = DataContainer<Data.Root>.Data.packages;

        string _packageData = null;

        for( int jx = 0; jx < packages.Length; ++jx )
        {
            // Free packages are stored only once they have a clear or open count above zero; paid
            // packages are stored only while unlocked.
            if(string.IsNullOrEmpty(packages[jx].iap))
            {
                if(packages[jx].ClearCount() <= 0 && packages[jx].OpenCount() <= 0)
                    continue;
            }
            else
            {
                // 잠긴 유료 패키지는 Pass
                if(packages[jx].record.isLocked)
                    continue;
            }
            
            // 0. 이름
            // 1. bits
            // 2. 등록된 레벨
            long bits = 0;

            Data.Level tLevel = null;

            int clearCount = 0;

            // Clear 여부
            bits += (packages[jx].record.isClear) ? 1 << 6 : 0;

            // 언락 여부
            bits += (packages[jx].record.isLocked) ? 1 << 5 : 0;

            // 언락 보상 받았는지
            bits += (packages[jx].record.isAchieveRegist) ? 1 << 4 : 0;

            // 언락했는지
            bits += (packages[jx].record.isNewUnlock) ? 1 << 3 : 0;

            // 클리어 애니메이션 봤는지
            bits += (packages[jx].record.isClearAnimation) ? 1 << 2 : 0;

            // 언락 애니메이션 봤는지
            bits += (packages[jx].record.isUnlockAnimation) ? 1 << 1 : 0;

            // 패키지 새거
            bits += (packages[jx].record.isNew) ? 1 << 0 : 0;

            // 오픈된 레벨 개수
            for( int index = 0 ; index < packages[jx].levels.Length; ++index )
            {
                tLevel = packages[jx].levels[index];
                // clearCount ends as one past the last cleared level, not as a tally: with levels
                // 0 and 2 cleared it is 3.
                if( tLevel.record.isClear )
                {
                    clearCount = index + 1;
                }
            }
            
            // An entry reads name_bits_clearCount; a cleared package still marked new, whose last
            // cleared level is index 1, gives name_65_2 (64 + 1).
            string _s = string.Format("{0}_{1}_{2}", packages[jx].name, bits, clearCount);

            if( !string.IsNullOrEmpty( _packageData ) )
                _packageData = string.Format("{0},{1}",  _packageData, _s );
            else
                _packageData = string.Format("{0}",  _s );
        }

        PDictionary fields = new PDictionary();
        fields.Add("questData", _questData);
        fields.Add("purchaseItem", _purchased);
        fields.Add("packageData", _packageData);
        fields.Add("starCount", DataContainer<Data.Root>.Data.StarCount());
        // saveTime is local time in the current culture's default string format.
        fields.Add("saveTime", System.DateTime.Now.ToString());
        

        // 저장 유저정보
        PlayerScore playerInfo = new PlayerScore();
        // The stored user id serves as both name and id, so SyncInfo and GetScores find this entry
        // by that same value.
        playerInfo.playername = PlayerPrefs.GetString("DATASYNC_FB_USERID", string.Empty);
        playerInfo.playerid = PlayerPrefs.GetString("DATASYNC_FB_USERID", string.Empty);
        playerInfo.points = 0;
        playerInfo.table = table;
        playerInfo.fields = fields;
        playerInfo.allowduplicates = false;

        Playtomic.Leaderboards.Save(playerInfo,
            new System.Action<PResponse>(
                (response) =>
                {
                    if( response.success )
                    {
                        if( callback != null ) { callback( SYNC_MESSAGE.SAVESUCCESS ); }
                    }
                    else
                    {
                        if( callback != null ) { callback( SYNC_MESSAGE.SAVEFAIL ); }
                    }
                }
            )
        );
    }

    /// <summary>
    /// Fetches this player's entry from the table and merges it into local data; the Load methods
    /// read only the first returned entry.
    /// </summary>
    public void SyncInfo(System.Action<SYNC_MESSAGE> callback = null)
    {
        if (AccessToken.CurrentAccessToken == null || string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId))
        {
            if( callback != null ) { callback( SYNC_MESSAGE.LOADFAIL ); }
            return;
        }
        // 테이블 구성
        string table = PriveLio.Context.BMPlatform.appID + "_info";

        PLeaderboardOptions op = new PLeaderboardOptions();
        op.table = table;
        
        op.playerid = PlayerPrefs.GetString("DATASYNC_FB_USERID", string.Empty);
        Playtomic.Leaderboards.List(op, new System.Action<List<PlayerScore>, int, PResponse>(
            (scores, numscores, response) =>
            {
                // Quests, purchases and packages are merged in that order before LOADSUCCESS is
                // reported; a failed request changes nothing locally.
                if( response.success )
                {
                    // 퀘스트 정보 동기화
                    LoadQuestData(scores);

                    // 구매한거 동기화
                    LoadPurchasedInfo(scores);

                    // 패키지
                    LoadPackageData(scores);

                    // callback
                    if(callback != null)
                    {
                        callback(SYNC_MESSAGE.LOADSUCCESS);
                    }
                }
                else
                {
                    if( callback != null ) { callback( SYNC_MESSAGE.LOADFAIL ); }
                }
            }
        ));
    }

    /// <summary>
    /// Merges an already fetched list, such as one from GetScores, without a network request; only
    /// the token check can make it report failure.
    /// </summary>
    public void SyncInfo(List<PlayerScore> scores, System.Action<SYNC_MESSAGE> callback = null)
    {
        if (AccessToken.CurrentAccessToken == null || string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId))
        {
            if( callback != null ) { callback( SYNC_MESSAGE.LOADFAIL ); }
            return;
        }

        // 퀘스트 정보 동기화
        LoadQuestData(scores);

        // 구매한거 동기화
        LoadPurchasedInfo(scores);

        // 패키지
        LoadPackageData(scores);
        
        // callback
        if(callback != null)
        {
            callback(SYNC_MESSAGE.LOADSUCCESS);
        }
    }

    /// <summary>
    /// Hands back the raw entries for this player, or null on a missing token or failed request, so
    /// callers must check for null.
    /// </summary>
    public void GetScores(System.Action<List<PlayerScore>> callback)
    {
        if (AccessToken.CurrentAccessToken == null || string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId))
        {
            if( callback != null ) { callback( null ); }
            return;
        }
        // 테이블 구성
        string table = PriveLio.Context.BMPlatform.appID + "_info";

        PLeaderboardOptions op = new PLeaderboardOptions();
        op.table = table;
        
        op.playerid = PlayerPrefs.GetString("DATASYNC_FB_USERID", string.Empty);
        Playtomic.Leaderboards.List(op, new System.Action<List<PlayerScore>, int, PResponse>(
            (scores, numscores, response) =>
            {
                if( response.success )
                {
                    if(callback != null)
                    {
                        callback(scores);
                    }
                }
                else
                {
                    if( callback != null ) { callback( null ); }
                }
            }
        ));
    }

	public void LoadQuestData(List<PlayerScore> scores)
	{
		// An empty list, a missing key or an empty value leaves all quests untouched.
		if(scores.Count > 0)
        {
            if(!scores[0].fields.ContainsKey("questData"))
                return;
            
			if(string.IsNullOrEmpty(scores[0].fields["questData"].ToString()))
                return;

            // Quest 개수만큼만 동기화를 시킨다.
            string[] _tempString = scores[0].fields["questData"].ToString().Split(',');
            Data.Quest[] quests = DataContainer<Data.Root>.Data.quests;

			// Entries past the local quest count are ignored, and quests without an entry keep
			// their state.
			for(int jx = 0; jx < _tempString.Length && jx < quests.Length; ++jx)
            {
                int bitValue = Convert.ToInt32(_tempString[jx]);
                // The number is turned into binary digits, read back as a decimal int and padded
                // to four digits: 5 becomes "101", then 101, then "0101". Index 0 is the clear bit
                // (8) and index 3 the new bit (1). A non-numeric entry throws FormatException.
                string _bits = string.Format("{0:0000}",Convert.ToInt32(Convert.ToString(bitValue, 2)));
                bool isClear = (_bits[0] == '1');
                bool isReward = (_bits[1] == '1');
                bool isAnim = (_bits[2] == '1');
                bool isNew = (_bits[3] == '1');

                // 로컬이 더 진행되어 있으면 넘어감
                if( (isClear == false && quests[jx].record.isClear) 
                    || (isReward == false && quests[jx].record.isRecive)) 
                    continue;
                 
                quests[jx].record.isClear = isClear;
                quests[jx].record.isRecive = isReward;
                quests[jx].record.isClearAnimation = isAnim;
                quests[jx].record.isNew = isNew;
                quests[jx].SaveContext();
            }
		}
	}

	public void LoadPurchasedInfo(List<PlayerScore> scores)
    {
        if(scores.Count > 0)
        {
            if(!scores[0].fields.ContainsKey("purchaseItem"))
                return;

            if(string.IsNullOrEmpty(scores[0].fields["purchaseItem"].ToString()))
                return;

            string targets = scores[0].fields["purchaseItem"].ToString();
            string[] array = targets.Split(',');
            // Stops one short of the end because the saved string ends with a comma, which leaves
            // an empty last element.
            for(int ix = 0; ix < array.Length - 1; ++ix)
            {
                // An item already owned is not granted again, so repeated syncs add at most one of
                // each id.
                if(PriveLio.Wallet.GetItemCount(array[ix]) <= 0)
                {
                    PriveLio.Wallet.Gain(array[ix], 1);
                    PriveLio.Wallet.Save();
                }
            }
        }
    }

    public void LoadPackageData( List<PlayerScore> scores )
    {
        if(scores.Count > 0)
        {
            if(!scores[0].fields.ContainsKey("packageData"))
                return;

            if(string.IsNullOrEmpty(scores[0].fields["packageData"].ToString()))
                return;

            // ","로 Split 했으므로
            // 0. 이름
            // 1. bits
            // 2. 등록된 레벨
            string[] _packages = scores[0].fields["packageData"].ToString().Split(',');

            for( int ix = 0 ; ix < _packages.Length ; ++ix )
            {
                string[] packageData = _packages[ix].Split('_');

                // Entries whose name matches no local package are skipped.
                int _index = System.Array.FindIndex( DataContainer<Data.Root>.Data.packages, (item) => item.name.Equals(packageData[0]));
                if (_index < 0)
                    continue;
                int bitValue = Convert.ToInt32(packageData[1]);
                // Uses the same binary-to-decimal padding as quests, to seven digits: 65 becomes
                // "1000001", so isClear (index 0) and isNew (index 6) are set. Unlike quests,
                // these flags overwrite the local ones without comparing progress.
                string _bits = string.Format("{0:0000000}",Convert.ToInt32(Convert.ToString(bitValue, 2)));
                
                // Clear 여부
                DataContainer<Data.Root>.Data.packages[_index].record.isClear = (_bits[0] == '1');

                // 언락 여부
                DataContainer<Data.Root>.Data.packages[_index].record.isLocked = (_bits[1] == '1');

                // 언락 보상 받았는지
                DataContainer<Data.Root>.Data.packages[_index].record.isAchieveRegist = (_bits[2] == '1');

                // 언락했는지
                DataContainer<Data.Root>.Data.packages[_index].record.isNewUnlock = (_bits[3] == '1');

                // 클리어 애니메이션 봤는지
                DataContainer<Data.Root>.Data.packages[_index].record.isClearAnimation = (_bits[4] == '1');

                // 언락 애니메이션 봤는지
                DataContainer<Data.Root>.Data.packages[_index].record.isUnlockAnimation = (_bits[5] == '1');

                // 패키지 새거
                DataContainer<Data.Root>.Data.packages[_index].record.isNew = (_bits[6] == '1');
                
                // The package record is persisted here; each level below saves its own record.
                DataContainer<Data.Root>.Data.packages[_index].SaveContext();

                // Level Index까지 얼마나 열렸는지 체크
                int _openLevelIndex = Convert.ToInt32(packageData[2]);
                Data.Level[] levels = DataContainer<Data.Root>.Data.packages[_index].levels;
                // Marks every level before the saved count as unlocked and cleared, bounded by the
                // local level count: a count of 3 clears levels 0 to 2.
                for(int jx = 0; jx < _openLevelIndex && jx < levels.Length; ++jx)
                {
                    levels[jx].record.locked = false;
                    levels[jx].record.isClear = true;
                    levels[jx].SaveContext();
                }
                // Then unlocks, without clearing, the level right after the last cleared one; with
                // a count of 3 that is level 3, if it exists.
                if(_openLevelIndex < levels.Length)
                {
                    levels[_openLevelIndex].record.locked = false;
                    levels[_openLevelIndex].SaveContext();
                }
            }    
        }
    }
}
