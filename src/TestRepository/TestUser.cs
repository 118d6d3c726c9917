/*
 * Holds a User field and exposes it only through the IUser interface property.
 */
using STM.Objects;
namespace STM
{
    public class TestUser
    {
        private User user = null;
        public TestUser(string domain, int id)
        {
        }
        public IUser IUser
        {
            get { return user; }
        }
    }
}
