/*
 * Represents a group name paired with either a role object or, when no role is set, an alternate
 * role name given as text. The Role and AlternateRoleName setters keep at most one of the two
 * non-null, and ResolveRoleName picks whichever is present. Ordering, Equals, the hash code and
 * the operators all go through the group name and the resolved role name, while ContentEquals
 * compares the stored members directly.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.TrackSystem
{
    public class LantavoUiGroupRolePair : LantavoOriginalRelatedBase<LantavoUiGroupRolePair>, ILantavoCompareWith<LantavoUiGroupRolePair>
    {
        /// <summary>
        /// Treats pairs as equal when their group names are equal, ignoring the role.
        /// </summary>
        public static readonly IEqualityComparer<LantavoUiGroupRolePair> GroupNameComparer
            = new LantavoTransformationComparer<LantavoUiGroupRolePair, String>(p => p.GroupName);

        private string _groupName;
        private LantavoRole _role;
        private string _alternateRoleName;

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    OnPropertyChanged();
                }
            }
        }

        public LantavoRole Role
        {
            get { return _role; }
            set
            {
                if (_role != value)
                {
                    _role = value;
                    // Assigning a role discards the alternate name and notifies for it first, so
                    // the two are never both set.
                    if ((_alternateRoleName != null) && (_role != null))
                    {
                        _alternateRoleName = null;
                        OnPropertyChanged("AlternateRoleName");
                    }
                    OnPropertyChanged();
                }
            }
        }

        public String AlternateRoleName
        {
            get { return _alternateRoleName; }
            set
            {
                // Ignored while a role is set; e.g. with Role non-null, assigning "X" leaves
                // AlternateRoleName null.
                if ((_alternateRoleName != value) && (_role == null))
                {
                    _alternateRoleName = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ResolveRoleName()
        {
            return Role?.DisplayName ?? AlternateRoleName;
        }

        #region Overrides of LantavoOriginalRelatedBase<LantavoUiGroupRolePair>

        public override void CopyContentFrom(LantavoUiGroupRolePair other, LantavoFullPartialMode mode)
        {
            if (other != null)
            {
                GroupName = other.GroupName;
                // Role is copied before AlternateRoleName because the alternate name can only be
                // set once Role is null.
                Role = other.Role;
                AlternateRoleName = other.AlternateRoleName;
            }
        }

        public override bool ContentEquals(LantavoUiGroupRolePair other, LantavoFullPartialMode mode)
        {
            return other != null
                   && GroupName == other.GroupName
                   && Role == other.Role
                   && AlternateRoleName == other.AlternateRoleName;
        }

        public override string ToString()
        {
            string roleName = ResolveRoleName();
            // E.g. group "G" with role name "R" gives "G:R"; with no role name it gives "G<no
            // role>".
            return GroupName + (roleName != null ? ":" + roleName : "<no role>");
        }

        #endregion

        #region Implementation of ILantavoCompareWith<in LantavoUiGroupRolePair>

        /// <summary>
        /// Orders first by group name, then by resolved role name, using ordinal comparison. A null
        /// value sorts before any other, and two null values are equal.
        /// </summary>
        public int CompareWith(LantavoUiGroupRolePair other)
        {
            if (other == null)
                return 1;

            // Both comparisons are computed up front, and the role comparison decides only when
            // the group names compare equal; e.g. ("A","x") against ("A","y") returns a negative
            // value.
            int groupCompare = other.GroupName == null ? (GroupName == null ? 0 : 1)
                : GroupName == null ? -1
                : string.CompareOrdinal(GroupName, other.GroupName);

            string thisRoleName = ResolveRoleName();
            string otherRoleName = other.ResolveRoleName();
            int roleCompare = otherRoleName == null ? (thisRoleName == null ? 0 : 1)
                : thisRoleName == null ? -1
                : string.CompareOrdinal(thisRoleName, otherRoleName);

            if (groupCompare == 0)
                return roleCompare;

            return groupCompare;
        }

        public override bool Equals(object obj)
        {
            // Here obj is typed object, so this is a reference comparison and does not call the
            // overloaded operator.
            if (this == obj) return true;
            if (obj == null) return false;
            // A non-pair becomes null through the cast, and CompareWith then returns 1, so the
            // result is false.
            return CompareWith(obj as LantavoUiGroupRolePair) == 0;
        }

        public override int GetHashCode()
        {
            // Built from the same two values CompareWith uses, so pairs that compare equal get the
            // same hash.
            return (GroupName?.GetHashCode() ?? 0) ^ (ResolveRoleName()?.GetHashCode() ?? 0);
        }

        public static bool operator ==(LantavoUiGroupRolePair left, LantavoUiGroupRolePair right)
        {
            // A null left operand equals only a null right operand, checked by reference through
            // the object cast.
            return (left?.Equals(right) ?? (object)right == null);
        }

        public static bool operator !=(LantavoUiGroupRolePair left, LantavoUiGroupRolePair right)
        {
            return !(left == right);
        }
        #endregion
    }
}
