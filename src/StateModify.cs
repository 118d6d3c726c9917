/*
 * Applies a modifier tree of StateList nodes onto a destination tree, creating, setting or
 * deleting nodes and marking each change with Modified and an Operation. Other methods read those
 * flags. Some extract subtrees, such as the added, modified, visible, session-inherited or
 * machine-level nodes, and they build new nodes only along branches that qualify. Others copy
 * trees, build a one-branch tree from a slash path, or push a single flag through a whole tree.
 * ProcessOperations then raises events, removes unlocked Delete nodes and clears the flags on the
 * rest, so any extraction that depends on those flags must run before it.
 */
using System;
using System.Collections.Generic;
using STM.Objects;
using STM.Enums;
using ScreenTransfer;

namespace STM
{
	class StateModify
	{
		/// <summary>
		/// Returns true when any node under a_Dest changed. The operation computed for the top
		/// level is discarded here.
		/// </summary>
		public static bool Modify(StateList a_Dest, StateList a_Modifier)
		{
			bool modified = false;
			ModifyState(a_Dest, a_Modifier, ref modified);
			return modified;
		}

		/// <summary>
		/// Handles one modifier node. The node is matched to a child of a_Dest, the modifier's
		/// children are applied recursively into that match, and then this level's own operation is
		/// decided. None means this level itself was left unchanged. a_Modified is shared across
		/// the whole recursion and is set to true by the first change anywhere.
		/// </summary>
		public static StateOperation ModifyState(StateList a_Dest, StateList a_Modifier, ref bool a_Modified)
		{
			StateOperation ret_op = StateOperation.None;
			StateOperation ret;
			int cnt;

			// A null modifier contributes nothing, so callers may pass an empty slot.
			if (a_Modifier == null)
				return StateOperation.None;

			// Root means that we can just do our children.
			if (a_Modifier.Root == true)
			{
				// A root modifier is only a container, so each of its children is applied at
				// a_Dest's own level. The last non-None result is returned. For child results Set,
				// None, Delete, ret_op goes Set, Set, Delete.
				cnt = a_Modifier.Count;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					StateList temp = null;
					a_Modifier.GetStateList(cnt1, ref temp);
					ret = ModifyState(a_Dest, temp, ref a_Modified);

					ret_op = (ret == StateOperation.None) ? ret_op : ret;
				}

				return ret_op;
			}


			bool add_to_dest_state = false;
			StateList dest_state = null;

			// Get the same StateList from the destination.
			a_Dest.GetStateList(a_Modifier, ref dest_state);
			// When no destination node matches, deleting an absent, unlocked node is a no-op. A
			// locked delete still creates the node, so the delete is kept as the node's operation
			// (see the add branch below).
			if (dest_state == null)
			{
				if (a_Modifier.Operation == StateOperation.Delete && a_Modifier.LockOperation == false)
					return StateOperation.None;

				add_to_dest_state = true;

				// Wasn't found, so we need to create a new state and add it in.
				dest_state = GetCopy(a_Modifier);
				// The new copy takes OnlyInherited from its destination parent, not from the
				// modifier. AllowedToModify later reads this flag from a_Dest.
				dest_state.OnlyInherited = a_Dest.OnlyInherited;
			}

			// Kept so that a rejected add can undo the a_Modified flag that the child recursion
			// may already have set. The rejected copy is never attached to a_Dest, so its changed
			// children are simply dropped.
			bool prev_modified = a_Modified;
			// Counts children that returned Delete. It is compared below with the number of
			// destination children that actually need deleting.
			int newModCnt = 0;
			bool oneIsNone = false;
			bool opAssigned = false;

			StateList temp2 = null;
			StateOperation op = StateOperation.None;
			cnt = a_Modifier.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				a_Modifier.GetStateList(cnt1, ref temp2);
				ret = ModifyState(dest_state, temp2, ref a_Modified);

				if (ret != StateOperation.None)
				{
					if (ret == StateOperation.Delete)
						newModCnt++;
				}


				if (oneIsNone == false)
				{
					if (ret == StateOperation.Set)
					{
						op = StateOperation.Set;
						oneIsNone = true;
					}
					else if (opAssigned == false || op != StateOperation.None)
					{
						op = ret;
						opAssigned = true;
					}
				}
			}

			// Permission is checked only after the children were applied. A new node is judged
			// against its parent with a_Existing false, and an existing node is judged against
			// itself with a_Existing true.
			if (add_to_dest_state == true)
			{
				if (AllowedToModify(a_Dest, a_Modifier, false) == false)
				{
					a_Modified = prev_modified;
					return StateOperation.None;
				}
			}
			else
			{
				if (AllowedToModify(dest_state, a_Modifier, true) == false)
					return StateOperation.None;
			}


			if (add_to_dest_state == false)
			{
				if (a_Modifier.Operation == StateOperation.Set)
				{
					// Setting a null value, or one Equals to the current value, changes nothing.
					// For example, with dest "5" and modifier "5" the node is not flagged.
					if (a_Modifier.Value == null || (dest_state.Value != null && dest_state.Value.Equals(a_Modifier.Value) == true))
						return StateOperation.None;

					dest_state.Value = a_Modifier.Value;
					op = StateOperation.Set;
				}
				else
				{
					// A leaf delete is refused when either the modifier or the existing node
					// carries LockOperation.
					if (a_Modifier.Count == 0 && a_Modifier.Operation == StateOperation.Delete)
					{
						if (a_Modifier.LockOperation == true || dest_state.LockOperation == true)
							return StateOperation.None;

						op = StateOperation.Delete;
					}
					else
					{
                        // A non-delete modifier whose children deleted nothing leaves this level
                        // unflagged. Any child sets have already been applied and flagged inside
                        // dest_state.
                        if ((newModCnt == 0 && a_Modifier.Operation != StateOperation.Delete))
                        {
                            return StateOperation.None;
                        }

						// Check and see if all elements are deleted.
						int count = 0;
                        StateList temp = null;
						int all_count = dest_state.Count;
						for (int s = 0; s < all_count; s++)
						{
							dest_state.GetStateList(s, ref temp);
							if (temp.WeakState == true && temp.Modified == false)
								count++;
						}

						// Example: with 4 children of which 1 is weak and untouched, 3 deletes are
						// needed. newModCnt 3 marks this node Delete, while 2 returns None.
						// Deleted children were flagged Modified by the recursion, so they are
						// never counted as weak.
						if (newModCnt < (dest_state.Count - count))
						{
							return StateOperation.None;
						}

						op = StateOperation.Delete;

						// The untouched weak children are flagged Delete so that they go away
						// together with their parent.
						for (int s = 0; s < all_count; s++)
						{
							dest_state.GetStateList(s, ref temp);
							if (temp.WeakState == true && temp.Modified == false)
							{
								temp.Modified = true;
								temp.Operation = StateOperation.Delete;
							}
						}
					}
				}
			}
			else
			{
				// A new node keeps the modifier's operation only when that operation is locked,
				// for example a locked Delete. Otherwise the new node is recorded as a Set.
				if (a_Modifier.LockOperation == true)
					op = a_Modifier.Operation;
				else
					op = StateOperation.Set;

				// Only here is the copy attached to the destination tree. It is marked owned and
				// takes its parent's owner.
				dest_state.Owned = true;
				dest_state.Owner = a_Dest.Owner;
				a_Dest.List.Add(dest_state);
			}

			// A locked delete with OverrideLockOperation on a locked node clears the lock through
			// the whole subtree. ProcessOperations removes Delete nodes only when they are
			// unlocked.
			if (a_Modifier.Operation == StateOperation.Delete &&
				a_Modifier.LockOperation == true && dest_state.LockOperation == true && a_Modifier.OverrideLockOperation == true)
			{
				SetLockOperation(dest_state, false);
			}

			dest_state.Modified = true;
			dest_state.Operation = op;
			a_Modified = true;

			// A leaf modifier applied to an existing node that has children spreads its operation,
			// Modified and Owned to every descendant. For example, a Set on a branch marks all
			// nodes under it Set.
			if (add_to_dest_state == false && a_Modifier.Count == 0 && dest_state.Count > 0)
			{
				SetOperation(dest_state, op, true);
				SetModified(dest_state, true);
				SetOwned(dest_state, true);
			}

			return op;
		}

		/// <summary>
		/// Wraps the text in double quotes when it contains Names._Separator. Quoted segments are
		/// the form ParsePath reads as one piece.
		/// </summary>
		public static string TypeToString(object a_Type)
		{
			string strType = a_Type.ToString();
			if (strType.IndexOf(Names._Separator) != -1)
				return string.Format("\"{0}\"", strType);

			return strType;
		}

		/// <summary>
		/// Returns one segment of the path and sets a_IndexAfter to where the next segment starts.
		/// Indexes refer to the path after CheckPath has trimmed it, which is the form
		/// BuildFromString passes. A start past the end, or a quoted segment that is never closed,
		/// gives null with -1.
		/// </summary>
		public static string ParsePath(string a_strPath, int a_StartIndex, ref int a_IndexAfter)
		{
			int start_index = a_StartIndex;
			CheckPath(ref a_strPath);
			int len = a_strPath.Length;
			if (a_StartIndex >= len)
			{
				a_IndexAfter = -1;
				return null;
			}

			int plus_one = 0;
			int end_index;
			// A quoted segment ends at a quote followed by a slash, and plus_one skips that quote.
			// For "a/b"/c from 0, the closing quote is at 4, the result is a/b and the next
			// segment starts at 6. A quoted last segment must end with a quote.
			if (a_strPath.ToCharArray()[a_StartIndex] == '\"')
			{
				start_index = a_StartIndex + 1;
				end_index = a_strPath.IndexOf("\"/", start_index);
				if (end_index == -1)
				{
					if (a_strPath.ToCharArray()[len - 1] != '\"')
					{
						a_IndexAfter = -1;
						return null;
					}
					end_index = len - 1;
				}
				else
					plus_one = 1;
			}
			else
			{
				end_index = a_strPath.IndexOf('/', a_StartIndex);
				// An unquoted last segment runs to the end, so a_IndexAfter becomes len + 1. For
				// a/b from 2, the result is b and the next start is 4.
				end_index = (end_index != -1) ? end_index : len;
			}

			string ret = a_strPath.Substring(start_index, end_index - start_index);

			a_IndexAfter = end_index + plus_one + 1;

			return ret;
		}

		/// <summary>
		/// Strips every leading and trailing slash, then writes the result back to the caller and
		/// also returns it.
		/// </summary>
		public static string CheckPath(ref string a_strPath)
		{
			string new_path = a_strPath.TrimStart(new char[] { '/' }).TrimEnd(new char[] { '/' });
			a_strPath = new_path;

			return new_path;
		}

		/// <summary>
		/// Builds a new tree holding only the branches that lead to leaves which are Set or locked,
		/// with every node it keeps marked Set. A node that has children but no qualifying
		/// descendant is dropped even if it is Set itself. A null input gives null.
		/// </summary>
		public static StateList GetAdd(StateList a_States)
		{
			StateList new_state = null;
			if (a_States == null)
				return null;

			StateList temp = null;
			StateList ret = null;

			int cnt = a_States.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				a_States.GetStateList(cnt1, ref temp);
				ret = GetAdd(temp);
				if (ret != null)
				{
					if (new_state == null)
						new_state = new StateList(a_States);

					new_state.List.Add(new StateList(ret));
				}
			}

			if (cnt == 0)
			{
				if (a_States.Operation == StateOperation.Set || a_States.LockOperation == true)
					new_state = new StateList(a_States);
			}

			if (new_state != null)
				new_state.Operation = StateOperation.Set;

			return new_state;
		}

        /// <summary>
        /// Returns the branches that lead to Modified nodes. A Modified node with no modified
        /// descendant is kept without children. a_States must not be null, because its Count is
        /// read first.
        /// </summary>
        public static StateList GetModified(StateList a_States)
        {
			StateList new_state = null;

			StateList temp = null;
            int cnt = a_States.Count;
            for (int cnt1 = 0; cnt1 < cnt; cnt1++)
            {
                a_States.GetStateList(cnt1, ref temp);
				temp = GetModified(temp);
				if (temp != null)
				{
					if (new_state == null)
						new_state = new StateList(a_States);

					new_state.List.Add(temp);
				}
			}

			if (a_States.Modified == true && new_state == null)
				new_state = new StateList(a_States);

			return new_state;
		}

		/// <summary>
		/// Like GetModified, but a modified Delete node first forces Delete and Modified onto its
		/// children in the source tree itself. For example, a deleted parent with two untouched
		/// children returns both children marked Delete.
		/// </summary>
		public static StateList GetFinalModified(StateList a_States)
		{
			StateList new_state = null;

			StateList temp = null;
			int cnt = a_States.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				a_States.GetStateList(cnt1, ref temp);

				// Force all children into delete mode if their parent
				// was deleted. 
				if (a_States.Operation == StateOperation.Delete && a_States.Modified == true)
				{
					temp.Operation = StateOperation.Delete;
					temp.Modified = true;
				}

				temp = GetFinalModified(temp);
				if (temp != null)
				{
					if (new_state == null)
						new_state = new StateList(a_States);

					new_state.List.Add(temp);
				}
			}

			if (a_States.Modified == true && new_state == null)
				new_state = new StateList(a_States);

			return new_state;
		}

		/// <summary>
		/// Returns the branches that lead to nodes flagged MachineLevel. A flagged node with no
		/// flagged descendant is kept without its children.
		/// </summary>
		public static StateList GetMachineLevel(StateList a_States)
		{
			StateList new_state = null;

			StateList temp = null;
			int cnt = a_States.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				a_States.GetStateList(cnt1, ref temp);
				temp = GetMachineLevel(temp);
				if (temp != null)
				{
					if (new_state == null)
						new_state = new StateList(a_States);

					new_state.List.Add(temp);
				}
			}

			if (a_States.MachineLevel == true && new_state == null)
				new_state = new StateList(a_States);

			return new_state;
		}

		/// <summary>
		/// Sets the operation on the tree, on every node when a_ModifyAll is true or otherwise on
		/// leaves only. Modified and Owned are then set on every non-root node.
		/// </summary>
		public static void ModifyAll(StateList a_State, StateOperation a_Operation, bool a_ModifyAll)
		{
			SetOperation(a_State, a_Operation, a_ModifyAll);
			SetModified(a_State, true);
			SetOwned(a_State, true);
		}

		/// <summary>
		/// Creates an empty node of the given type that copies the source's flags, creator and
		/// owner state. Operation starts as None, and the source's value and children are not
		/// copied.
		/// </summary>
		public static StateList GetNewBy(IStateList a_GetFrom, object a_Type)
		{
			if (a_GetFrom == null)
				return null;

			StateList ret = new StateList(a_Type);
			ret.Inherit = a_GetFrom.Inherit;
			ret.OnlyInherited = a_GetFrom.OnlyInherited;
			ret.SessionsInherit = a_GetFrom.SessionsInherit;
			ret.Owned = a_GetFrom.Owned;
			ret.Operation = StateOperation.None;
			ret.LockOperation = a_GetFrom.LockOperation;
			ret.VisibleToAll = a_GetFrom.VisibleToAll;
            ret.MachineLevel = a_GetFrom.MachineLevel;
			ret.WeakState = a_GetFrom.WeakState;
			ret.Creator = a_GetFrom.Creator;

			return ret;
		}

		/// <summary>
		/// Adds the value and the operation to GetNewBy's copy. Operation is assigned while the
		/// copy's LockOperation is false, and the copied lock value is put back afterwards, so keep
		/// this order when editing.
		/// </summary>
		public static StateList GetCopy(IStateList a_GetFrom)
		{
			if (a_GetFrom == null)
				return null;

			StateList ret = GetNewBy(a_GetFrom, a_GetFrom.Type);
			ret.Value = a_GetFrom.Value;
			bool temp = ret.LockOperation;
			ret.LockOperation = false;
			ret.Operation = a_GetFrom.Operation;
			ret.LockOperation = temp;

			return ret;
		}

		/// <summary>
		/// Deep copy of the tree. a_CopyValues applies only to the top node, because children are
		/// always copied with their values.
		/// </summary>
		public static StateList GetCopyAll(IStateList a_GetFrom, bool a_CopyValues)
		{
			if (a_GetFrom == null)
				return null;

			StateList ret = GetCopy(a_GetFrom);
			if (a_CopyValues == false)
				ret.Value = null;

			int cnt = a_GetFrom.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				StateList child = GetCopyAll(a_GetFrom.GetStateListInterface(cnt1), true);
				ret.List.Add(child);
			}

			return ret;
		}

		public static StateList GetCopyAll(IStateList a_GetFrom)
		{
			return GetCopyAll(a_GetFrom, true);
		}

		/// <summary>
		/// Keeps root and VisibleToAll nodes. A hidden node is still kept, as a bare copy, when it
		/// is the ancestor of a visible node, because the path down to that node must exist.
		/// </summary>
		public static StateList GetOnlyVisible(IStateList a_GetFrom)
		{
			StateList ret_state = null;
			if (a_GetFrom == null)
				return null;

			int cnt = a_GetFrom.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				StateList child = GetOnlyVisible(a_GetFrom.GetStateListInterface(cnt1));
				if (child != null)
				{
					if (ret_state == null)
						ret_state = GetCopy(a_GetFrom);

					ret_state.List.Add(child);
				}
			}

			if (a_GetFrom.Root == false && a_GetFrom.VisibleToAll == false)
				return ret_state;

			if (ret_state == null)
				ret_state = GetCopy(a_GetFrom);

			return ret_state;
		}

		/// <summary>
		/// Drops every non-root node whose Type equals Names.Events._This, together with everything
		/// beneath it. All other nodes are copied.
		/// </summary>
		public static StateList GetWithEventsRemoved(IStateList a_GetFrom)
		{
			StateList ret_state = null;
			if (a_GetFrom == null)
				return null;

			if (a_GetFrom.Root == false && a_GetFrom.Type.Equals(Names.Events._This) == true)
				return null;

			int cnt = a_GetFrom.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				StateList child = GetWithEventsRemoved(a_GetFrom.GetStateListInterface(cnt1));
				if (child != null)
				{
					if (ret_state == null)
						ret_state = GetCopy(a_GetFrom);

					ret_state.List.Add(child);
				}
			}

			if (ret_state == null)
				ret_state = GetCopy(a_GetFrom);

			return ret_state;
		}

		/// <summary>
		/// A non-root node without SessionsInherit cuts off its whole subtree, even when
		/// descendants have the flag set.
		/// </summary>
		public static StateList GetSessionInherited(IStateList a_GetFrom)
		{
			StateList ret_state = null;
			if (a_GetFrom == null)
				return null;

			if (a_GetFrom.Root == false && a_GetFrom.SessionsInherit == false)
				return null;

			int cnt = a_GetFrom.Count;
			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				StateList child = GetSessionInherited(a_GetFrom.GetStateListInterface(cnt1));
				if (child != null)
				{
					if (ret_state == null)
						ret_state = GetCopy(a_GetFrom);

					ret_state.List.Add(child);
				}
			}

			if (ret_state == null)
				ret_state = GetCopy(a_GetFrom);

			return ret_state;
		}

		/// <summary>
		/// True only when there is at least one child and every direct child has the given
		/// operation. With a_BreakOnLockOperation set, any locked child also makes the result
		/// false. Grandchildren are not checked.
		/// </summary>
		public static bool IsEveryChildOperation(IStateList a_State, StateOperation a_Operation, bool a_BreakOnLockOperation)
		{
			if (a_State == null)
				return false;

			int cnt = a_State.Count;
			if (cnt == 0)
				return false;

			for (int cnt1 = 0; cnt1 < cnt; cnt1++)
			{
				IStateList child = a_State.GetStateListInterface(cnt1);
				if (child.Operation != a_Operation)
					return false;

				// When a user releases an object, they may have just released it
				// on top of a group. They just want it now placed in their folder.
				// We really don't care of its in a group or not. BUT if its locked
				// by another user we would probably want to check and see if its locked
				// by someone else.
				if (a_BreakOnLockOperation == true && child.LockOperation == true)
					return false;
			}

			return true;
		}

		public static bool IsEveryChildOperation(IStateList a_State, StateOperation a_Operation)
		{
			return IsEveryChildOperation(a_State, a_Operation, false);
		}

		/// <summary>
		/// Children are walked from the last to the first, so RemoveAt never shifts an index still
		/// to be visited. Each child gets its events before its own children are processed.
		/// Afterwards the child is either removed, when it is an unlocked Delete, or has its flags
		/// reset, so a later Modify starts from a clean tree.
		/// </summary>
		private static void ProcessOperations(IClassRoom a_ClassRoom, IItem a_Item, StateList a_State, string a_StatePath)
		{
			if (a_State == null)
				return;

			if (Utils.Communication.IAmServer == true && a_State.Root == true)
				StateEvents.ProcessEvents(a_ClassRoom, a_Item, a_State);

			StateList temp;
			int cnt = a_State.List.Count - 1;

			if (cnt >= 0)
			{
				do
				{
					temp = a_State.List[cnt] as StateList;
					// Untouched children of a deleted node become Delete before they are
					// processed. The recursion then carries the delete down the whole subtree.
					if (a_State.Operation == StateOperation.Delete && temp.Operation == StateOperation.None)
						temp.Operation = StateOperation.Delete;

					if (Utils.Communication.IAmServer == true)
						StateEvents.ProcessEvents(a_ClassRoom, a_Item, temp);

					string strPath;
					// Paths are built from the types along the way. For types a then b the path is
					// Names.Concat("a", "b"), and types containing the separator are quoted.
					if (a_StatePath.Length == 0)
					{
						strPath = TypeToString(temp.Type);
					}
					else
					{
						strPath = Names.Concat(a_StatePath, TypeToString(temp.Type));
					}

					if (Types.IsRelay(Utils.Communication.Me) == false && temp.Modified == true)
						StateEvents.ProcessCustomEvents(a_ClassRoom, a_Item, temp, strPath);

					ProcessOperations(a_ClassRoom, a_Item, temp, strPath);

					if (temp.Operation == StateOperation.Delete && temp.LockOperation == false)
						a_State.List.RemoveAt(cnt);
					else
					{
						temp.Operation = StateOperation.None;
						temp.Modified = false;
					}
				}
				while (--cnt >= 0);
			}
		}

        // this is we don't need to pass the path down,
        // we can override easier this way.
        public static void ProcessOperations(IClassRoom a_ClassRoom, IItem a_Item, StateList a_State)
        {
            ProcessOperations(a_ClassRoom, a_Item, a_State, "");
        }



		/// <summary>
		/// With an operation given, the method works on a deep copy that has the operation on its
		/// leaves and Modified set on every node, so a_States is left unchanged. Recursive calls
		/// pass None, so the copy is made only once. Unlike ProcessOperations, nothing is removed
		/// or reset here.
		/// </summary>
		private static void ProcessRelayOperations( IClassRoom a_ClassRoom, IItem a_Item, IUser a_DestUser, StateList a_States, StateOperation a_Operation, string a_StatePath)
		{
			StateList temp;
			StateList states;

			if (a_Operation != StateOperation.None)
			{
				states = GetCopyAll(a_States);
				StateModify.SetOperation(states, a_Operation, false);
				StateModify.SetModified(states, true);
			}
			else
				states = a_States;

			int cnt = states.List.Count - 1;
			if (cnt >= 0)
			{
				do
				{
					temp = states.List[cnt] as StateList;
					if (temp == null)
					{
						string strState = "nullptr";
						System.Diagnostics.Trace.WriteLine(string.Format("State = {0}", strState));
					}

					string strPath;
					if (a_StatePath.Length == 0)
						strPath = TypeToString(temp.Type);
					else
						strPath = Names.Concat(a_StatePath, TypeToString(temp.Type));

					if (temp.Modified == true)
						StateEvents.ProcessCustomRelayEvents(a_ClassRoom, a_Item, a_DestUser, temp, strPath);

					ProcessRelayOperations(a_ClassRoom, a_Item, a_DestUser, temp, StateOperation.None, strPath);
				}
				while (--cnt >= 0);
			}
		}

		public static void ProcessRelayOperations(IClassRoom a_ClassRoom, IItem a_Item, IUser a_DestUser, StateList a_States, StateOperation a_Operation)
		{
			ProcessRelayOperations(a_ClassRoom, a_Item, a_DestUser, a_States, a_Operation, "");
		}

		/// <summary>
		/// With a_MarkAll set, every non-root node gets the operation; otherwise only leaves do. A
		/// root node never receives an operation.
		/// </summary>
		public static void SetOperation(StateList a_State, StateOperation a_Operation, bool a_MarkAll)
		{
			if (a_State != null)
			{
				int cnt = a_State.Count;

				if (a_State.Root == false)
				{
					if (a_MarkAll == true)
					{
						a_State.Operation = a_Operation;
					}
					else if (cnt == 0)
					{
						a_State.Operation = a_Operation;
					}
				}

				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetOperation(temp, a_Operation, a_MarkAll);
				}
			}
		}

		/// <summary>
		/// Applies the Owned flag to the whole state tree of the item.
		/// </summary>
		public static void SetOwned(IStateListAccessOwner a_Item, bool a_Owned)
		{
			SetOwned(a_Item.States, a_Owned);
		}

		/// <summary>
		/// Follows the same pattern as the Set* helpers below: the value goes on every non-root
		/// node of the tree, and a null tree is ignored.
		/// </summary>
		public static void SetCreator(StateList a_State, IUser a_Creator)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.Creator = a_Creator;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetCreator(temp, a_Creator);
				}
			}
		}

		/// <summary>
		/// Unlike the other helpers, this one also sets the owner on a root node.
		/// </summary>
		public static void SetOwner(StateList a_State, IItem a_Owner)
		{
			if (a_State != null)
			{
				a_State.Owner = a_Owner;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetOwner(temp, a_Owner);
				}
			}
		}

		public static void SetInherit(StateList a_State, bool a_Inherit)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.Inherit = a_Inherit;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetInherit(temp, a_Inherit);
				}
			}
		}

		public static void SetOnlyInherited(StateList a_State, bool a_OnlyInherited)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.OnlyInherited = a_OnlyInherited;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetOnlyInherited(temp, a_OnlyInherited);
				}
			}
		}

		public static void SetSessionsInherit(StateList a_State, bool a_Inherit)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.SessionsInherit = a_Inherit;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetSessionsInherit(temp, a_Inherit);
				}
			}
		}

		public static void SetOwned(StateList a_State, bool a_Owned)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.Owned = a_Owned;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetOwned(temp, a_Owned);
				}
			}
		}

		/// <summary>
		/// Used by ModifyState to unlock a subtree so that ProcessOperations will remove it.
		/// </summary>
		public static void SetLockOperation(StateList a_State, bool a_Lock)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.LockOperation = a_Lock;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetLockOperation(temp, a_Lock);
				}
			}
		}

		public static void SetModified(StateList a_State, bool a_Modified)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.Modified = a_Modified;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetModified(temp, a_Modified);
				}
			}
		}

		public static void SetVisibleToAll(StateList a_State, bool a_Visible)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.VisibleToAll = a_Visible;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetVisibleToAll(temp, a_Visible);
				}
			}
		}

        public static void SetMachineLevel(StateList a_State, bool a_MachineLevel)
        {
            if (a_State != null)
            {
                if (a_State.Root == false)
                    a_State.MachineLevel = a_MachineLevel;

                int cnt = a_State.Count;
                StateList temp = null;
                for (int cnt1 = 0; cnt1 < cnt; cnt1++)
                {
                    a_State.GetStateList(cnt1, ref temp);
                    SetMachineLevel(temp, a_MachineLevel);
                }
            }
        }

		/// <summary>
		/// Weak nodes that are left untouched by a delete of their siblings are deleted along with
		/// their parent in ModifyState.
		/// </summary>
		public static void SetWeakState(StateList a_State, bool a_WeakState)
		{
			if (a_State != null)
			{
				if (a_State.Root == false)
					a_State.WeakState = a_WeakState;

				int cnt = a_State.Count;
				StateList temp = null;
				for (int cnt1 = 0; cnt1 < cnt; cnt1++)
				{
					a_State.GetStateList(cnt1, ref temp);
					SetWeakState(temp, a_WeakState);
				}
			}
		}

		/// <summary>
		/// A root a_Compare requires every one of its children to be found in a_Orig, and a root
		/// with no children gives true. A non-root a_Compare is looked up by Type among a_Orig's
		/// children and must not be marked Delete; its own children are then checked recursively.
		/// Values are not compared.
		/// </summary>
		public static bool HasState(IStateList a_Orig, IStateList a_Compare)
		{
			if (a_Orig != null && a_Compare != null)
			{
				if (a_Compare.Root == true)
				{
					int cnt = a_Compare.Count;
					for (int cnt1 = 0; cnt1 < cnt; cnt1++)
					{
						if (HasState(a_Orig, a_Compare.GetStateListInterface(cnt1)) == false)
							return false;
					}

					return true;
				}
				else
				{
					IStateList temp = a_Orig.GetStateListInterface(a_Compare.Type);
					if (temp == null || temp.Operation == StateOperation.Delete)
						return false;

					int cnt = a_Compare.Count;
					for (int cnt1 = 0; cnt1 < cnt; cnt1++)
					{
						if (HasState(temp, a_Compare.GetStateListInterface(cnt1)) == false)
							return false;
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Turns a path into a single branch, and only the deepest node gets a_Value. For a/b/c
		/// with 5, the result is a, with child b, with child c whose value is 5. An empty path, or
		/// an unclosed quote, gives null.
		/// </summary>
		public static StateList BuildFromString(string a_Path, object a_Value)
		{
			StateList ret = null;
			string str;
			int start_index = 0;
			int end_index = 0;
			StateList cur = null;
			StateList temp = null;

			CheckPath(ref a_Path);
			int len = a_Path.Length;

			while (start_index < len)
			{
				str = ParsePath(a_Path, start_index, ref end_index);

				if (str == null && end_index == -1)
					return null;

				// The first segment becomes the returned top node, and each later segment is
				// nested under the previous one.
				if (start_index == 0)
				{
					ret = new StateList(str);
					cur = ret;

					start_index = end_index;
					continue;
				}

				start_index = end_index;

				if (cur.GetStateList(str, ref temp) == false)
				{
					temp = new StateList(str);
					cur.List.Add(temp);
					cur = temp;
				}
				else
					cur = temp;
			}

			// The value is set only once the whole path has been consumed.
			if (end_index >= len && cur != null)
				cur.Value = a_Value;

			return ret;
		}

		public static StateList BuildFromString(string a_Path)
		{
			return BuildFromString(a_Path, null);
		}

		/// <summary>
		/// Appends one line per leaf, giving its slash path, any value and its operation. Interior
		/// nodes only contribute their type to the path.
		/// </summary>
		private static void GetStringRepresentation(IStateList a_State, string  a_Cur, ref string a_Ret)
		{
			if (a_State.Count == 0)
			{
				string op = (a_State.Operation == StateOperation.None) ?
					"(None)" : ((a_State.Operation == StateOperation.Set) ? "(Set)" :
					((a_State.Operation == StateOperation.Delete) ? "(Delete)" : ""));

				string val = (a_State.Value != null) ? " = " + a_State.Value.ToString() : "";

				string new_str = string.Format("{0}/{1}{2}  ", a_Cur, a_State.Type.ToString(), val);

				a_Ret = a_Ret + "\r\n" + new_str + op;
			}
            else
            {
                int cnt = a_State.Count;
                string str;
                for (int cnt1 = 0; cnt1 < cnt; cnt1++)
                {
                    str = string.Format("{0}/{1}", a_Cur, a_State.Type.ToString());
                    GetStringRepresentation(a_State.GetStateListInterface(cnt1), str, ref a_Ret);
                }
            }
        }

		/// <summary>
		/// Each leaf line is preceded by a line break, so the text begins with one. For r with a
		/// child x holding 3 as a Set, the text is a line break followed by /r/x = 3  (Set).
		/// </summary>
		public static string GetStringRepresentation(IStateList a_State)
		{
            string strBegin = "";
			string ret = strBegin;
			GetStringRepresentation(a_State, strBegin, ref ret);

			return ret;
		}

		/// <summary>
		/// only_inherit holds when the destination accepts only inherited state and the modifier is
		/// owned but not inherited. A new node is then refused, while an existing node is refused
		/// only if it is also flagged Inherit. Null arguments always refuse.
		/// </summary>
		private static bool AllowedToModify(StateList a_Dest, StateList a_Modifier, bool a_Existing)
		{
			if (a_Dest != null && a_Modifier != null)
			{
				bool only_inherit = (a_Dest.OnlyInherited == true && a_Modifier.Inherit == false && a_Modifier.Owned == true) ? true : false;

				if (a_Existing == true)
				{
					if ((only_inherit && a_Dest.Inherit) == true)
						return false;
				}
				else if (only_inherit == true)
					return false;

				return true;
			}

			return false;
		}
	}
}
