using System;
using System.Collections.Generic;
using UnityEngine;

using Rebar.Util;

// This represents items in the game.
public class Item
{
    /// <summary>
    /// Only subclasses can construct items. A negative ID or a missing name throws, so a bad data
    /// entry stops loading instead of producing a half-built item.
    /// </summary>
    protected Item( Dictionary<string, object> dict, int sortOrder ) {
        
        ID = dict.Get( "id", 0 );
        if( ID < 0 ) {
            throw new ArgumentException( "ID " + ID + " is invalid" );
        }
        
        // Name defaults to null so that an absent key can be told apart from a present one and
        // rejected.
        Name = dict.Get<string, string, object>( "name", null );
        if( Name == null ) {
            throw new ArgumentException( "Item ID " + ID + " is missing a name" );
        }
        IconResourceScene = dict.Get<string, string, object>( "icon", null );
        Description = dict.Get( "description", "description not provided" );
        SortOrder = sortOrder;
    }
    
    /// <summary>
    /// The identifier for this item.  Unique within all items and perks.
    /// </summary>
    public readonly int ID;
    /// <summary>
    /// The display name of this item.
    /// </summary>
    public string Name { get; protected set; }
    /// <summary>
    /// A description of this item.  Describes its effect or behavior.
    /// </summary>
    public string Description { get; protected set; }
    /// <summary>
    /// The Unity scene for loading the icon image.
    /// </summary>
    public readonly string IconResourceScene;
    /// <summary>
    /// The image to display for this item.  This must be loaded via LoadIcon()
    /// before icon is available.
    /// </summary>
    public Sprite Icon { get { return GetResource<Sprite>( IconResourceScene ); } }
    /// <summary>
    /// An overall sort order at which this item should be sorted relative to
    /// other items.
    /// </summary>
    public readonly int SortOrder;
    /// <summary>
    /// A notification posted when an item icon resource has been loaded.
    /// </summary>
    public const string IconLoadedNotification = "ItemIconLoaded";
    
    /// <summary>
    /// The extractor keeps only the Sprite. Because it differs from the loaded instance,
    /// LoadResource destroys that instance after the extraction. A null return leaves the icon
    /// unloaded, so a later LoadIcon will try again.
    /// </summary>
    public void LoadIcon() {

        LoadResource( IconResourceScene, IconLoadedNotification, delegate( GameObject loadedObject ) {
            var resources = loadedObject.GetComponent<ItemResources>();
            if( resources == null || resources.Icon == null ) {
                Debug.LogError( "Item " + Name + " (" + ID + ") is missing its icon resource." );
                return null;
            }
            // Icon must be non-null beyond this point.
            return resources.Icon;
        });
    }
    /// <summary>
    /// Clears the loading flag, so a load still in flight discards its result when it arrives.
    /// </summary>
    public void UnloadIcon() { UnloadResource( IconResourceScene ); }

    // A ResourceInfo simply holds on to an *instance* of a loaded resource, and whether
    //  or not that instance is still loading.
    private class ResourceInfo {
        public object LoadedResource;
        public bool Loading;
    }
    // This stores all of the resources that have been loaded, along with whether they are
    //  still loading.
    private Dictionary<string, ResourceInfo> resources = new Dictionary<string, ResourceInfo>();
    
    /// <summary>
    /// Common code to start loading a prefab on behalf of this item.
    /// </summary>
    /// <param name="resourceScene">The scene holding the prefab.</param>
    /// <param name="notification">The name of the notification that should be posted after the resource has successfully loaded.</param>
    protected void LoadResource( string resourceScene, string notification = null, Func<GameObject,object> resourceExtractor = null ) {
        
        // First check the resource info mapped for this scene.  This method will
        //  do nothing if the resource currently is loading or if it has already loaded.
        var info = resources.Get<ResourceInfo, string, ResourceInfo>( resourceScene, null );
        // Entries are never removed from the map. Unloading only resets their state, so each scene
        // keeps one entry for the item's lifetime.
        if( info == null ) {
            // No resource info yet for this scene.  Create one.
            info = new ResourceInfo();
            resources[ resourceScene ] = info;
        }
        
        // If a resource is already loading or already loaded, do nothing.
        if( ! info.Loading && info.LoadedResource == null ) {
            // Not loading and not loaded.  Perform the load.
            info.Loading = true;
            PrefabLoader.Load( resourceScene, delegate( GameObject loadedObject ) {
                
                // First instantiate the loaded object, since what we wish to store
                //  must be an instance of the prefab, not the prefab itself.
                loadedObject = GameObject.Instantiate( loadedObject );
                
                // The null check comes after Instantiate, so a failed prefab load relies on
                // Instantiate yielding null rather than throwing.
                if( loadedObject == null ) {
                    // We didn't get back an instance to store.  Just flag this resource
                    //  as not loading and don't store anything.
                    info.Loading = false;
                    return;
                }
                
                // UnloadResource cleared Loading while the prefab was in flight. Storing the
                // instance now would keep alive a resource the caller already released.
                if( ! info.Loading ) {
                    // The resource was unloaded before it could be loaded.
                    // Unload the resource instance that was loaded, but do nothing more.
                    GameObject.Destroy( loadedObject );
                    return;
                }
                
                // Get the finished-loaded resource.  If the caller didn't supply
                //  an extractor function, we just hold on to the object we asked
                //  to be loaded.
                if( resourceExtractor == null ) {
                    info.LoadedResource = loadedObject;
                } else {
                    // A null result from the extractor leaves the resource counted as not loaded,
                    // and the instance is destroyed below.
                    info.LoadedResource = resourceExtractor( loadedObject );
                }
                
                // No longer loading.
                info.Loading = false;

                // If the resource is different from the object that got loaded, then
                //  our resource certainly no longer needs the root object anymore, and
                //  it should be destroyed.
                if( ! ReferenceEquals( loadedObject, info.LoadedResource ) ) {
                    // The extractor kept only a part of the instance, such as a Sprite. The rest
                    // of the instantiated object is not needed and is destroyed here.
                    GameObject.Destroy( loadedObject );
                }
                
                // Send any supplied notification that all is well.
                if( notification != null ) {
                    NotificationCenter.DefaultCenter.PostNotification( notification, this );
                }
            }, false );
        }
    }
    
    /// <summary>
    /// Returns null when the resource is unloaded, still loading, or of a different type than T.
    /// </summary>
    protected T GetResource<T>( string resourceScene ) where T : class {
        var info = resources.Get<ResourceInfo, string, ResourceInfo>( resourceScene, null );
        if( info == null ) {
            return null;
        }
        return info.LoadedResource as T;
    }
    
    protected void UnloadResource( string resourceScene ) {
        var info = resources.Get<ResourceInfo, string, ResourceInfo>( resourceScene, null );
        if( info != null ) {
            // Clearing Loading first makes any in-flight load callback destroy its instance
            // instead of storing it.
            info.Loading = false;
            var gameObject = info.LoadedResource as GameObject;
            // Null this out now to prevent race conditions (or at least mitigate them)
            info.LoadedResource = null;
            // An extracted resource such as a Sprite is not a GameObject. In that case only the
            // reference is dropped.
            if( gameObject != null ) {
                GameObject.Destroy( gameObject );
            }
        }
    }
}
