namespace Albevan.Remoting
{
    /// <summary>
    /// A file's version-control status. Nothing sets one yet.
    /// </summary>
    public enum LizardFileStatus
    {
    }

    /// <summary>
    /// The shell icon overlay shown on a file; each name follows its overlay key.
    /// </summary>
    public enum LizardOverLayStatus
    {
        UnknownStatus,
        NotCheckedOut,
        CheckedInWritable
    }
}
