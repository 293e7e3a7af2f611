/*
 * Holds the trigger sets that one trigger group places on one scope client, keyed by each set's
 * handle. The constructor registers the group with its target client. OnTriggerNotification marks
 * the matching sets as released and stores their time stamps. SingleSettings collects the binding
 * settings of all sets into an array for the client.
 */
using System;
using System.Collections.Generic;


using TwinCAT.Scope2.Communications;


namespace TwinCAT.Scope2.ScopeClient
{
    /// <summary>
    /// Internal class used by the scope client to handle a TriggerGroup. This
    /// class is used by the TwinCAT.Scope2.ScopeClient.TriggerGroup class
    /// and cannot be directly used by the application.
    /// </summary>
    class SingleTriggerGroup
    {
        /// <summary>
        /// Shared by all instances and pre-incremented, so the first group gets handle 1.
        /// </summary>
        static uint GroupCounter = 0;

        TriggerGroup parentTriggerGroup;
        TcAdsSingleScopeClient targetClient;
        Dictionary<uint, TcAdsScopeClientSingleTriggerSet> singleTrigerSets;
        uint singleGroupHandle;


        /// <summary>
        /// All fields are set before the group is handed to targetClient.AddSingleTriggerGroup, so
        /// the client already sees its handle, parent and empty set table.
        /// </summary>
        internal SingleTriggerGroup(TriggerGroup parent, TcAdsSingleScopeClient targetClient)
        {
            singleTrigerSets =
                new Dictionary<uint, TcAdsScopeClientSingleTriggerSet>();
            this.parentTriggerGroup = parent;
            this.targetClient = targetClient;
            singleGroupHandle = ++SingleTriggerGroup.GroupCounter;

            this.targetClient.AddSingleTriggerGroup(this);

        }

        #region properties
        internal TriggerGroup ParentTriggerGroup
        {
            get
            {
                return parentTriggerGroup;
            }
        }


        internal TcAdsSingleScopeClient TargetClient
        {
            get
            {
                return targetClient;
            }
        }


        /// <summary>
        /// Returns the dictionary itself rather than a copy, so changes made by callers affect this
        /// group.
        /// </summary>
        internal Dictionary<uint, TcAdsScopeClientSingleTriggerSet> SingleTriggerSets
        {
            get
            {
                return singleTrigerSets;
            }
        }


        public uint SingleGroupHandle
        {
            get
            {
                return singleGroupHandle;
            }
        }


        /// <summary>
        /// Builds a new array on each read, with one entry per set in the dictionary's enumeration
        /// order; a group with no sets gives an empty array.
        /// </summary>
        internal BindSingleTriggerSettings[] SingleSettings
        {
            get
            {
                List<BindSingleTriggerSettings> bset =
                    new List<BindSingleTriggerSettings>(this.singleTrigerSets.Count);


                foreach (TcAdsScopeClientSingleTriggerSet stgSet in this.singleTrigerSets.Values)
                {
                    bset.Add(stgSet.BindTriggerSettings);
                }



                return bset.ToArray();

            }
        }

        #endregion


        /// <summary>
        /// Creates a set tied to this group and stores it under its Handle; Dictionary.Add throws
        /// ArgumentException if that handle is already stored.
        /// </summary>
        internal TcAdsScopeClientSingleTriggerSet AddSingleTriggerSet
            (ClientChannel targetChannel, TriggerCombineOptions combineOption,
            TriggerReleaseOptions releaseOption, double threshold)
        {
            TcAdsScopeClientSingleTriggerSet stgSet =
                new TcAdsScopeClientSingleTriggerSet(this, targetChannel, combineOption,
                releaseOption, threshold);

            singleTrigerSets.Add(stgSet.Handle, stgSet);

            return stgSet;
        }

        /// <summary>
        /// For each sample whose handle belongs to this group, stores the time stamp and then sets
        /// Released. An empty array changes nothing.
        /// </summary>
        internal void OnTriggerNotification
            (TriggerNotificationSample[] triggerNotificationSample)
        {

            foreach (TriggerNotificationSample sample in triggerNotificationSample)
            {
                //In most cases the trigger is not for this client, so the trigger handle will not
                // be in this groups dictionary. We just ignore it because we cannot raise an event
                // here.
                TcAdsScopeClientSingleTriggerSet stgSet = null;

                if (singleTrigerSets.ContainsKey(sample.singleTriggerHandle))
                {
                    stgSet = singleTrigerSets[sample.singleTriggerHandle];
                    stgSet.ReleaseTime = sample.timeStamp;
                    stgSet.Released = true;
                }
            }
        }

    }
}
