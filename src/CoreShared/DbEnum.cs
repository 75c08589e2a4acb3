namespace EHR.CoreShared
{
    /// <summary>
    /// The patient sources; each member's name is the cache key of that source's patient list.
    /// </summary>
    public enum DbEnum
    {
        Hospital,
        Clinic
    }
}
