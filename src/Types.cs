/*
 * Runtime type checks and string parsing for STM items. The Is methods compare an object's exact
 * runtime type, so subclasses never match. ItemFromString reads a semicolon-separated record and
 * uses GetParam to pull fields by position into a ClassRoom, Session or User.
 */
using System;
using STM.Enums;
using STM.Objects;
namespace STM
{
	public class Types
	{
		public static bool IsUser(object a_Obj)
		{
			return a_Obj.GetType().Equals(typeof(User));
		}
		
		public static bool IsRelayUser(object a_Obj)
		{
			// Only a User with a Parent counts; any other object gives false without being cast.
			return IsUser(a_Obj) ? (a_Obj as IUser).Parent != null : false;
		}
		
		public static bool IsRelay(object a_Obj)
		{
			return a_Obj.GetType().Equals(typeof(Relay));
		}
		
		public static bool IsSession(object a_Obj)
		{
			return a_Obj.GetType().Equals(typeof(Session));
		}
		
		public static bool IsClassroom(object a_Obj)
		{
			return a_Obj.GetType().Equals(typeof(ClassRoom));
		}
		
		public static bool IsClassroomOrSession(object a_Obj)
		{
			return IsClassroom(a_Obj) || IsSession(a_Obj);
		}

		/// <summary>
		/// The first field is the tag: "c;Room1" gives a ClassRoom named Room1, "u;2;7;bob" gives
		/// User("bob", 7, (UserType)2), and an unknown tag gives null.
		/// </summary>
		public static IItem ItemFromString(string a_str)
		{
			string type = GetParam(a_str, 0);
			IItem ret = null;
			if(type == null) return null;
			if(type.Equals("c"))
				ret = new ClassRoom(GetParam(a_str, 1));
			else if (type.Equals("s"))
				ret = new Session(GetParam(a_str, 1), SessionType.Local);
			else if(type.Equals("u"))
			{
                string stype = "", sid = GetParam(a_str, 2);
				stype = GetParam(a_str, 1);
				ret = new User(GetParam(a_str, 3), Convert.ToInt32(sid),
					(UserType)Convert.ToInt32(stype), new UserInfo());
			}
			return ret;
		}

		/// <summary>
		/// Returns the field at a_Index, or null past the last field: for "u;2;7", index 1 gives
		/// "2" and index 5 gives null.
		/// </summary>
		private static string GetParam(string a_From, int a_Index)
		{
			int pos, subscript;
			string ret = null;
			bool done = false;
			int oldpos = 0;
			subscript = 0;
			while(subscript <= a_Index)
			{
				pos = a_From.IndexOf(";", oldpos);
				if(pos == -1)
				{
					pos = a_From.Length;
					done = true;
				}
				if(subscript == a_Index)
					ret = a_From.Substring(oldpos, pos - oldpos);
				oldpos = pos + 1;
				subscript++;
				// Stopping here keeps oldpos, now past the end, from reaching IndexOf.
				if(done) break;
			}
			return ret;
		}
	}
}
