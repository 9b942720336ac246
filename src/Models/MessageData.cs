namespace FacebookLivePrinter.Models
{
    /// <summary>A notice that a long task is running (DangChay = true) or has ended.</summary>
    public record MessageData(string NoiDung, bool DangChay);

    /// <summary>Asks for a nick's Facebook profile to be opened.</summary>
    public record OpenFacebookProfileMessage(string Nick);
}
