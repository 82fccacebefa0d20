/*
 * Base class for a connection's owner: NetIO calls OnConnect and OnDisconnect, which do nothing
 * unless overridden.
 */
namespace NetDog_Lib
{
    public class Client
    {
        public NetIO netIO;

        public virtual void OnConnect()
        {
        }

        public virtual void OnDisconnect()
        {
        }
    }
}
