/*
 * Builds a ClassRoom from the given name and hands it out only through the IClassRoom interface.
 */
using STM.Objects;

namespace STM
{
    public class TestClassroom
    {
        private ClassRoom classroom = null;
        public TestClassroom(string name)
        {
            classroom = new ClassRoom(name);
        }
        public IClassRoom IClassroom
        {
            get { return classroom; }
        }
    }
}
