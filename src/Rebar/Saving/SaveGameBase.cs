
/*
 * Holds a save's identity and lets another save fill it in. Both Merge overloads copy ID, name and
 * provider only while this identity has no ID, so an existing identity is never overwritten.
 */
namespace Rebar.Saving
{
    public class SaveGameBase<TMainData> where TMainData : MainDataBase
    {
        public readonly IdentityData Identity;
        internal TMainData LastSaveData;

        public SaveGameBase(TMainData data)
        {
            // Keeps the same IdentityData object as data, not a copy, so later Merge writes show
            // in data too.
            Identity = data.IdentityData;
        }

        public SaveGameBase(IdentityData identities)
        {
            Identity = identities;
        }

        public virtual void Merge(TMainData other)
        {
            if(string.IsNullOrEmpty(Identity.ID))
            {
                Identity.ID = other.IdentityData.ID;
                Identity.IdentityName = other.IdentityData.IdentityName;
                Identity.Provider = other.IdentityData.Provider;
            }
        }

        public virtual void Merge(SaveGameBase<TMainData> other)
        {
            if(string.IsNullOrEmpty(Identity.ID))
            {
                Identity.ID = other.Identity.ID;
                Identity.IdentityName = other.Identity.IdentityName;
                Identity.Provider = other.Identity.Provider;
            }
        }

        public virtual bool Validate()
        {
            // Accepts every save unless overridden.
            return true;
        }

        public virtual void BecomeCurrentGame() {}
        public virtual void ResignCurrentGame() {}
    }
}
