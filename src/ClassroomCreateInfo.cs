/*
 * Ties one classroom to a user list that starts empty. Two entries are equal when their classrooms
 * are equal, whatever users they hold. Destroy suppresses the empty finalizer.
 */
using System;

namespace STM
{
  // Represents a classroom(s) to be created to be used with CreateClassrooms.
  internal class ClassroomCreateInfo
  {
    // Classroom info
    public STM.Objects.IClassRoom ClassRoom;
    public UserList UserList;

    public ClassroomCreateInfo(STM.Objects.IClassRoom a_pClassRoom)
    {
      ClassRoom = a_pClassRoom;
      UserList = new UserList();
    }

    public override bool Equals(object a_pCompare)
    {
      if (a_pCompare == null) { return false; }
      // Only the exact type passes, so an instance of a derived class never compares equal here.
      if (a_pCompare.GetType() != typeof(ClassroomCreateInfo)) { return false; }

      ClassroomCreateInfo comp = a_pCompare as ClassroomCreateInfo;
      if (ClassRoom.Equals(comp.ClassRoom)) { return true; }

      return false;
    }

    public void Destroy()
    {
      GC.SuppressFinalize(this);
    }

    ~ClassroomCreateInfo()
    {
    }
  }
}
