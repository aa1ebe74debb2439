/*
 * Stand-in for OblaLia.CommunicationClassLibrary: something whose shown state can be reset.
 */
namespace OblaLia.CommunicationClassLibrary
{
    public interface IClearable
    {
        void Clear();
    }
}
