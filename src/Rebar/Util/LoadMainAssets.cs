/*
 * Loads local asset bundles once, then signals completion through the overridable FinishedLoading.
 * Start passes true when the shared AssetBundleLoader already has a manifest and skips loading;
 * otherwise StartLoad sets the design resolution, loads the bundles and passes false.
 */
using UnityEngine;
using System.Collections;

namespace Rebar.Util {
	public class LoadMainAssets : MonoBehaviour {
		
		public int DesignResolution;
		
		void Start () {
			if (AssetBundleLoader.GetAssetBundleManifest() != null)
			{
				Debug.Log("loadmainassets finished loading");
				FinishedLoading(true);
			}
			else
			{
				Debug.Log("starting loadmainassets");
				this.StartCoroutine(StartLoad());	
			}
		}
		
		protected virtual IEnumerator StartLoad()
		{
			AssetBundleLoader.SetDesignResolution(DesignResolution);
			yield return this.StartCoroutine(LoadLocalAssetBundles());
			
			FinishedLoading(false);
		}
		
		protected virtual void FinishedLoading(bool alreadyLoaded) {}
		
		protected virtual IEnumerator LoadLocalAssetBundles()
		{
			yield return this.StartCoroutine(AssetBundleLoader.LoadAssetBundleManifest());
			
			var manifest = AssetBundleLoader.GetAssetBundleManifest();
			if (manifest != null)
			{	
				var variantBundles = new System.Collections.Generic.HashSet<string>();
				var allVariantBundles = new System.Collections.Generic.HashSet<string>();
				foreach (var bundle in manifest.GetAllAssetBundlesWithVariant())
				{
					allVariantBundles.Add(bundle);
					// Cutting at the last dot gives one base name per variant set: local/ui.hd and
					// local/ui.sd both become local/ui, which is loaded once as a scaled bundle.
					variantBundles.Add(bundle.Substring(0, bundle.LastIndexOf('.')));
				}
				
				foreach (var bundle in variantBundles)
				{
					if (bundle.StartsWith("local/"))
					{
						yield return this.StartCoroutine(AssetBundleLoader.LoadScaledAssetBundle(bundle));
					}
				}
				
				foreach (var bundle in manifest.GetAllAssetBundles())
				{
					// Variant files are skipped here because their base name was loaded above;
					// other bundles under local/ load one at a time.
					if (!allVariantBundles.Contains(bundle) && bundle.StartsWith("local/"))
					{
						yield return this.StartCoroutine(AssetBundleLoader.LoadAssetBundle(bundle));
					}
				}
			}
		}
	}
}
