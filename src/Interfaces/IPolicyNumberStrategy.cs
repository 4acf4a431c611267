/*
 * Gets the integer program id, the kind the adapter factory takes, from a policy number.
 */
namespace CysaRio.Ralrolor.Interfaces
{
    public interface IPolicyNumberStrategy
    {
        int GetProgramId(string policyNumber);
    }
}
