/*
 * Contract for a persisted squad: IDs, creation time, description and running state. It also has
 * read-only Deletable, HasDefaultDescription and IsSentinelSquad, which Squad computes from other
 * members.
 */
namespace Seldevel.Persistence
{
    public interface ISquad
    {
        int DbID { get; set; }
        System.Guid Guid { get; set; }
        System.DateTime CreatedTimestamp { get; set; }
        string Description { get; set; }
        bool IsCurrentlyRunning { get; set; }
        bool Deletable { get; }
        bool IsNewlyCreated { get; set; }
        bool HasDefaultDescription { get; }
        bool IsSentinelSquad { get; }
    }
}
