/*
 * Declares the Initialize and Ping pair that each model interface inherits.
 */
namespace SelbeDor.Model
{
    // Base model
    public interface IModelBase
    {
        bool Initialize();
        bool Ping();
    }
}
