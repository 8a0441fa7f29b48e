/*
 * Caches session objects by ID in front of an abstract Fetch and evicts the least recently used
 * ones. Get serves a fresh enough cached value, or else starts one Fetch per ID and queues every
 * caller's callback until that fetch completes and its result is cached. Non-retained entries form
 * a doubly linked list from oldest to newest, and only they count toward capacity. Retain takes an
 * entry out of the list so it is never evicted, and Release puts it back as the newest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay {
	public abstract class CachingObjectFactory<TID, TValue, TFetchHint> : ITeamPlayObjectFactory<TID, TValue, TFetchHint>
		where TValue : SessionObject {

		/// <summary>
		/// Recency list node: Next points to the newer neighbour and Previous to the older one;
		/// retained entries are kept unlinked.
		/// </summary>
		protected class CacheEntry {
			public TID           ID;
			public TValue        Value;
			public bool          Retained;
			public CacheEntry    Next;
			public CacheEntry    Previous;
		}

		public TeamPlaySession Session { get; private set; }

		protected Dictionary<TID, CacheEntry> cache = new Dictionary<TID, CacheEntry>();
		private Dictionary<TID, List<TeamPlayCallback<TValue>>> callbacks = new Dictionary<TID, List<TeamPlayCallback<TValue>>>();

		private CacheEntry newest;
		private CacheEntry oldest;
		private int capacity;
		/// <summary>
		/// Counts only the entries in the linked list, so retained entries never trigger eviction.
		/// </summary>
		private int nonretainedItems;

		public CachingObjectFactory(TeamPlaySession session, int capacity) {
			Session = session;
			this.capacity = capacity;
		}

		public virtual TValue GetCached(TID objectID) {
			CacheEntry entry;
			if (cache.TryGetValue(objectID, out entry)) {
				if (!entry.Retained && entry != newest) {
					// We're not the newest item in the list, so we must not be retained. Move this item to the
					// end of the list so that it's less likely to get removed from the cache.
					if (newest != null) {
						// Example: with A, B, C from oldest to newest, getting A links it after C,
						// makes B the oldest and leaves the order B, C, A.
						newest.Next = entry;
					}
					if (entry.Previous == null) {
						oldest = entry.Next;
					} else {
						entry.Previous.Next = entry.Next;
					}
					entry.Next.Previous = entry.Previous;
					entry.Next = null;
					entry.Previous = newest;
					newest = entry;
				}
				return entry.Value;
			} else {
				return null;
			}
		}

		public void Get(TID objectID, DateTime timeRequirement, TFetchHint fetchHint,
			TeamPlayCallback<TValue> callback) {

			var cached = GetCached(objectID);
			// The cached value is used only if its LastUpdate is later than timeRequirement; the
			// callback then gets a null response.
			if (cached != null && timeRequirement < cached.LastUpdate) {
				if (callback != null) {
					callback(null, cached);
				}
				return;
			}

			List<TeamPlayCallback<TValue>> callbacksList;
			// Only the first request for an ID starts a fetch; requests that arrive while it is
			// pending just join its callback list.
			if (!callbacks.TryGetValue(objectID, out callbacksList)) {
				callbacksList = new List<TeamPlayCallback<TValue>>();
				callbacks.Add(objectID, callbacksList);

				if (callback != null) {
					callbacksList.Add(callback);
				}

				Fetch(objectID, timeRequirement, fetchHint, (response, fetchedValue) => {
					if (fetchedValue != null) {
						InsertIntoCache(objectID, fetchedValue);
					}

					// The key is removed before callbacks run, so a callback that calls Get for
					// this ID starts a new fetch instead of changing the list being iterated.
					// Exceptions are logged so later callbacks still run.
					callbacks.Remove(objectID);
					foreach (var cb in callbacksList) {
						try {
							cb(response, fetchedValue);
						}
						catch (Exception e) {
							Debug.LogException(e);
						}
					}
				});

			} else if (callback != null) {
				callbacksList.Add(callback);
			}
		}


		public TValue GetCachedOrCreateNew(TID objectID) {
			TValue val = GetCached(objectID);
			if (val != null) {
				return val;
			}

			val = CreateNew(objectID);
			InsertIntoCache(objectID, val);
			return val;
		}

		protected abstract TValue CreateNew(TID objectID);

		private void InsertIntoCache(TID objectID, TValue value) {
			CacheEntry entry;
			bool newEntry;
			if (cache.TryGetValue(objectID, out entry)) {
				newEntry = false;
				entry.Value = value;
			} else {
				newEntry = true;
				entry = new CacheEntry {
					Value = value,
					ID = objectID
				};
			}

			// A retained entry only gets its new value. A listed entry is unlinked and relinked as
			// the newest; the unlink decrements its count and the next step restores it.
			if (!entry.Retained) {
				if (entry != newest) {
					if (!newEntry) {
						RemoveEntryFromLinkedList(entry);
						nonretainedItems++;
					}
					if (newest != null) {
						newest.Next = entry;
					}
					entry.Previous = newest;
					newest = entry;
					if (oldest == null) {
						oldest = entry;
					}
				}

				cache[objectID] = entry;

				if (newEntry) {
					nonretainedItems++;
					ShrinkToCapacity();
				}
			}
		}

		public void Invalidate(TID objectID) {
			CacheEntry entry;
			if (cache.TryGetValue(objectID, out entry)) {
				cache.Remove(objectID);
				RemoveEntryFromLinkedList(entry);
			}
		}

		public void Retain(TID objectID, TValue value) {
			CacheEntry entry;
			if (!cache.TryGetValue(objectID, out entry)) {
				entry = new CacheEntry {
					ID = objectID,
					Retained = true,
				};
				cache[objectID] = entry;
			}

			entry.Value = value;
			RemoveEntryFromLinkedList(entry);
			// Set retained to true even if we didn't retain it. This is to enforce the following invariant:
			// If an item is in cache but not retained, it's in the linked list.
			if (!entry.Retained) {
				entry.Retained = true;
			}
		}

		private void RemoveEntryFromLinkedList(CacheEntry entry) {
			if (!entry.Retained) {
				if (entry == newest) {
					newest = entry.Previous;
				}
				if (entry == oldest) {
					oldest = entry.Next;
				}
				if (entry.Next != null) {
					entry.Next.Previous = entry.Previous;
				}
				if (entry.Previous != null) {
					entry.Previous.Next = entry.Next;
				}
				entry.Next = null;
				entry.Previous = null;
				nonretainedItems--;
			}
		}


		/// <summary>
		/// Returns whether the ID is cached. Releasing a retained entry appends it as the newest
		/// and may evict the oldest; an entry that is not retained is left unchanged.
		/// </summary>
		public bool Release(TID objectID) {
			CacheEntry entry;
			if (cache.TryGetValue(objectID, out entry)) {
				if (entry.Retained) {
					entry.Retained = false;
					entry.Previous = newest;
					if (newest == null) {
						oldest = entry;
					} else {
						newest.Next = entry;
					}
					newest = entry;

					nonretainedItems++;
					ShrinkToCapacity();
				}
				return true;
			} else {
				return false;
			}
		}

		protected abstract void Fetch(TID objectID, DateTime timeRequirement, TFetchHint fetchHint,
			TeamPlayCallback<TValue> callback);

		private void ShrinkToCapacity() {
			// Removes at most one entry, which is enough because each caller has just added one.
			// Example: with capacity 2, inserting A, B, C raises the count to 3, which drops A and
			// makes B the oldest.
			if (nonretainedItems > capacity) {
				// We're over capacity. Remove the least-recently used item.
				cache.Remove(oldest.ID);
				oldest = oldest.Next;
				oldest.Previous = null;
				nonretainedItems--;
			}
		}
	}
}
