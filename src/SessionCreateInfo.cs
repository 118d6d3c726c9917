using System;

namespace STM
{
  // Represents a session(s) to be created to be used with CreateSessions.
  internal class SessionCreateInfo
  {
    // Session info
    public STM.Objects.IClassRoom ClassRoom;
    public STM.Objects.ISession Session;
    // Removes a session that is requested to be removed instead.
    private bool m_bRemove;

    public SessionCreateInfo(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession)
    {
      ClassRoom = a_pClassRoom;
      Session = a_pSession;
      // New entries request creation until Remove is set to true.
      m_bRemove = false;
    }

    public bool Remove
    {
      get
      {
        return m_bRemove;
      }
      set
      {
        m_bRemove = value;
      }
    }

    /// <summary>
    /// The Remove flag is ignored here, so a removal request equals a creation request for the same
    /// classroom and session.
    /// </summary>
    public override bool Equals(object a_pCompare)
    {
      if (a_pCompare == null) { return false; }
      if (a_pCompare.GetType() != typeof(SessionCreateInfo)) { return false; }

      SessionCreateInfo comp = a_pCompare as SessionCreateInfo;
      if (ClassRoom.Equals(comp.ClassRoom) && Session.Equals(comp.Session)) { return true; }

      return false;
    }

    public void Destroy()
    {
      GC.SuppressFinalize(this);
    }

    ~SessionCreateInfo()
    {
    }
  }
}
