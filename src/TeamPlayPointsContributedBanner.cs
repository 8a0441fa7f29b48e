/*
 * Queues one banner per tournament whenever points are submitted, and shows them one at a time
 * through a single scene object that persists across scene loads. The static side collects entries
 * in a shared queue. When banners are allowed, it schedules either loading the banner prefab or
 * asking the live instance to show the next entry. Each instance loads team logo resources on
 * start, then dequeues an entry, fills in the points, profile picture and team logo, and plays its
 * animation; finishing clears the active entry so the next one can show. When the queue is empty
 * or banners are disallowed, the object destroys itself and clears the static instance, so a later
 * submission loads the prefab afresh.
 */
using System.Collections.Generic;

using UnityEngine;

using Rebar;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;

public class TeamPlayPointsContributedBanner
   : MonoBehaviour
{
   /// <summary>
   /// The one live banner; null until the prefab load callback sets it, and null again after
   /// OnDestroy.
   /// </summary>
   private static TeamPlayPointsContributedBanner Instance;

   public TextBox Points;
   public SpriteRenderer ProfilePicture;
   public SpriteRenderer TeamLogo;
   public Sprite DefaultProfilePicture;
   public ParticleSystem InBurstParticles;
   public ParticleSystem TransferParticles;

   private SaveGame SaveGame;
   /// <summary>
   /// Entry currently being animated; while it is non-null, ShowNextBanner will not start another.
   /// </summary>
   private BannerInfo ActiveInfo;
   private TeamLogos Logos;

   /// <summary>
   /// Static so that submissions still queue while no banner object exists.
   /// </summary>
   private static Queue<BannerInfo>
      BannersToDisplay
      = new Queue<BannerInfo>();

   /// <summary>
   /// Submissions are only noticed after this runs; it also retries showing banners whenever banner
   /// permission changes.
   /// </summary>
   public static void Initialize()
   {
      NotificationCenter.DefaultCenter.AddObserver(
         PointsSubmitted,
         "TeamPlayPointsSubmitted",
         null,
         false
      );

      BannerOverlays.AllowBannersChanged += HandleAllowBannersChanged;
   }

   private static void HandleAllowBannersChanged()
   {
      StartBanners();
   }

   private static void PointsSubmitted(
      Notification note
   )
   {
      Debug.Log("Noted points submitted");

      // One banner for each tournament the points went to, as TeamPlay posts them.
      var tournamentsToPoints = note.UserInfo.Get<Dictionary<Tournament, int>, string, object>(
         TeamPlay.TournamentsToPointsKey,
         new Dictionary<Tournament, int>()
      );

      foreach (var submitted in tournamentsToPoints)
      {
         BannersToDisplay.Enqueue(
            new BannerInfo{
               Points = submitted.Value,
               Tournament = submitted.Key
            }
         );
      }

      StartBanners();
   }

   private static void StartBanners()
   {
      if (BannerOverlays.AllowBanners && BannersToDisplay.Count > 0)
      {
         // Deferred with zero delay. When no instance exists this only loads the prefab, and the
         // first entry is then shown from Start rather than here.
         ThreadingUtil.Instance.RunLater(
            delegate{
               if (Instance == null)
               {
                  ScenePrefabLoader.Load(
                     "TeamPlayPointsContributed",
                     delegate(GameObject go){
                        Instance = go.GetComponent<TeamPlayPointsContributedBanner>();
                     }
                  );
               }
               else
               {
                  Instance.ShowNextBanner();
               }
            },
            0f
         );
      }
   }

   private void Start()
   {
      // Keeps the banner alive across scene loads so a queued sequence is not cut off.
      DontDestroyOnLoad(gameObject);

      ScenePrefabLoader.Load(
         "CommonTeamResources",
         delegate(GameObject go)
         {
            if (go != null)
            {
               this.Logos = go.GetComponent<TeamLogos>();
               // Logos are kept only if the loaded object has the component; otherwise it is
               // destroyed and InitializeBanner leaves the logo unchanged.
               if (this.Logos)
               {
                  DontDestroyOnLoad(go);
               }
               else
               {
                  GameObject.Destroy(go);
               }
            }
         }
      );

      ShowNextBanner();
   }

   private void OnDestroy()
   {
      // Clears the static reference only if it still points at this object.
      if (Instance == this)
      {
         Instance = null;
      }

      if (this.Logos)
      {
         Destroy(this.Logos.gameObject);
      }
   }

   private void ShowNextBanner()
   {
      // Returns while a banner is animating; AnimationFinished clears ActiveInfo and then calls
      // this again.
      if (Points == null || this.ActiveInfo != null)
      {
         return;
      }

      if (BannersToDisplay.Count == 0 || !BannerOverlays.AllowBanners)
      {
         // OnDestroy clears Instance, so the next StartBanners call loads a fresh prefab.
         Destroy(gameObject);
      }
      else
      {
         this.ActiveInfo = BannersToDisplay.Dequeue();
         InitializeBanner();
      }
   }

   private void AnimationFinished()
   {
      this.ActiveInfo = null;

      ShowNextBanner();
   }

   private void PlayBurstParticle()
   {
      InBurstParticles.Play();
   }

   private void PlayTransferParticle()
   {
      TransferParticles.Play();
   }

   private void InitializeBanner()
   {
      // "N0" adds group separators and no decimals, e.g. 12345 becomes "12,345" under an English
      // culture.
      Points.Text = ActiveInfo.Points.ToString("N0");

      // The default is set first so a previous banner's picture does not linger; the callback
      // replaces it only if a sprite arrives and the renderer still exists.
      ProfilePicture.sprite = DefaultProfilePicture;
      FacebookProfilePicture.GetPicture(
         sprite =>
         {
            if (ProfilePicture && sprite)
            {
               ProfilePicture.sprite = sprite;
            }
         }
      );

      int logoIndex = TeamFactory.ClanIDIdentifierToTelratraTeam(
         ActiveInfo.Tournament.PlayerClanID
      );

      // An index outside the array bounds keeps whatever logo sprite was shown before.
      if(
         Logos
         && logoIndex >= 0
         && logoIndex < Logos.UILogos.Length
      )
      {
         this.TeamLogo.sprite = Logos.UILogos[logoIndex];
      }

      Animator anim = GetComponent<Animator>();
      anim.Play("pointscontributed");
   }

   private class BannerInfo
   {
      public int Points;
      public Tournament Tournament;
   }
}
