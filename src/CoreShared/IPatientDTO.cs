namespace EHR.CoreShared
{
    /// <summary>
    /// A patient as the caches hand it around; the services key Redis entries by its Id.
    /// </summary>
    public interface IPatientDTO
    {
        int Id { get; set; }
    }
}
