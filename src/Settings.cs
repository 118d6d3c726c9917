/*
 * Pairs a classroom with an item, and two pairs are equal only when both members match. Settings
 * declares no members.
 */
using System;

namespace STM
{
  public class ClassroomItemPair
  {
    public STM.Objects.IClassRoom Classroom;
    public STM.Objects.IItem Item;


    public ClassroomItemPair(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IItem a_Item)
    {
      Classroom = a_ClassRoom;
      Item = a_Item;
    }

    public override bool Equals(object a_Compare)
    {
      if (a_Compare == null) { return false; }
      // Requires the exact type, so an instance of a derived class never equals a pair.
      if (!a_Compare.GetType().Equals(typeof(ClassroomItemPair)))
      {
        return false;
      }
      ClassroomItemPair _Comp = a_Compare as ClassroomItemPair;
      // Equals is called on the argument's members, with this pair's values passed in.
      if (_Comp.Item.Equals(Item) && _Comp.Classroom.Equals(Classroom))
      {
        return true;
      }
      return false;
    }

  }

  public class Settings
  {
  }
}
