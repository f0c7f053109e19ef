/*
 * Holds one rule linking a policy to a target item, with excluded and final flags and a rule
 * index, and compares rules by target item and excluded flag.
 */
using System;

using System.Collections.Generic;

namespace SelneNiaCore.DAL
{
    public class PolicyToSDTIRecord
    {
        private int _idPolicy;

        private int _idTargetItem;

        private bool _isExcluded;

        private bool _isFinal;

        private int _ruleIndex;

        /// <summary>
        /// Both IDs start at a fixed sentinel, the same value IdGenerator.GetNextId puts in its out
        /// parameter before fetching; the flags start false and RuleIndex starts at 0.
        /// </summary>
        public PolicyToSDTIRecord()
        {
            this._idPolicy = -2000000001;
            this._idTargetItem = -2000000001;
        }

        public int idPolicy
        {
            get { return this._idPolicy; }
            set { this._idPolicy = value; }
        }

        public int idTargetItem
        {
            get { return this._idTargetItem; }
            set { this._idTargetItem = value; }
        }

        public bool IsExcluded
        {
            get { return this._isExcluded; }
            set { this._isExcluded = value; }
        }

        public bool IsFinal
        {
            get { return this._isFinal; }
            set { this._isFinal = value; }
        }

        public int RuleIndex
        {
            get { return this._ruleIndex; }
            set { this._ruleIndex = value; }
        }

        /// <summary>
        /// Two rules match when both are non-null and share target item and excluded flag;
        /// idPolicy, IsFinal and RuleIndex are ignored, so rules from different policies can match.
        /// </summary>
        public static bool Match(PolicyToSDTIRecord rule1, PolicyToSDTIRecord rule2)
        {
            if ((rule1 == null) || (rule2 == null))
            {
                return false;
            }
            if (rule1.idTargetItem != rule2.idTargetItem)
            {
                return false;
            }
            if (rule1.IsExcluded != rule2.IsExcluded)
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// True when both lists are non-null, equal in length, and each rule in the first matches
		/// some rule in the second. Matches are not paired off: a first list [A, A] and a second
		/// list [A, B] give true, while swapping the lists gives false.
		/// </summary>
		public static bool MatchRules(List<PolicyToSDTIRecord> policyRules1, List<PolicyToSDTIRecord> policyRules2)
        {
            if ((policyRules1 == null) || (policyRules2 == null))
            {
                return false;
            }
            if (policyRules1.Count != policyRules2.Count)
            {
                return false;
            }

            foreach (PolicyToSDTIRecord rule1 in policyRules1)
            {
                bool found = false;
                foreach (PolicyToSDTIRecord rule2 in policyRules2)
                {
                    if (Match(rule1, rule2))
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
