/*
 * List item for one achievement. It shows coin or money icons depending on the active world and
 * forwards claim-button clicks through OnClaimedEvent, passing itself so the list knows which item
 * was claimed.
 */
using System;
using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.Data;

namespace BrataRen.CityMerge.UI
{
    public class AchievementItemController : ListItemComponentBinding
    {
		public GameObject coin;
		public GameObject money;
		public GameObject activeCoin;
		public GameObject activeMoney;

		public delegate void OnClickedClaimDelegate(AchievementItemController item);

		public event OnClickedClaimDelegate OnClaimedEvent;

        public Button claimButton;

        public int Id
        {
            get
            {
                // Parses the last dot-separated segment of ContextPath, so "achievements.3" gives
                // 3. A non-numeric segment yields 0, because TryParse overwrites the -1 default on
                // failure.
                string[] split = ContextPath.Split('.');
                string id = split[split.Length - 1];

                int parsedId = -1;
                int.TryParse(id, out parsedId);
                return parsedId;
            }
        }

        protected override void Start()
        {
			base.Start ();
            claimButton.onClick.AddListener(OnClaim);
			Init ();
        }

		public void Init()
		{
			// The first world uses the coin icons; every other world uses the money icons.
			bool isfirst = World.ActiveWorld == WorldType.First;
			coin.SetActive (isfirst);
			activeCoin.SetActive (isfirst);
			money.SetActive (!isfirst);
			activeMoney.SetActive (!isfirst);
		}

        private void OnClaim()
        {
            if (OnClaimedEvent != null)
            {
                OnClaimedEvent.Invoke(this);
            }
        }
    }

}
