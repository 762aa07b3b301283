/// <summary>
/// Carries one message as a string ID plus one float parameter. Receivers get it by value through
/// Behavior.ReceiveMessage, as ProcedureManager does when it cancels script overrides with an ID
/// from Messages.
/// </summary>
public struct Message
{
    /// <summary>
    /// Do not change, this is used by hardcoded messages!
    /// </summary>
    public readonly string m_messageID;
    public readonly float m_mainParameter;

    public Message(string messageID)
    {
        m_messageID = messageID;
        // With the one-argument constructor the parameter stays at zero, so a receiver cannot tell
        // an explicit zero from no parameter.
        m_mainParameter = 0;
    }

    public Message(string messageID, float mainParameter)
    {
        m_messageID = messageID;
        m_mainParameter = mainParameter;
    }
}

/// <summary>
/// Holds the shared ID strings for Message. They are static readonly fields rather than const, so
/// C# does not accept them as switch case labels; receivers have to compare them with equality
/// checks.
/// </summary>
public class Messages
{
    public static readonly string HUNGER_REDUCED = "HUNGER_REDUCED";
    public static readonly string BOREDOM_REDUCED = "BOREDOM_REDUCED";
    public static readonly string BLADDER_REDUCED = "BLADDER_REDUCED";
    public static readonly string REST_REDUCED = "REST_REDUCED";

    public static readonly string UNCOVER_SYMPTOMS = "UNCOVER_SYMPTOMS";
    public static readonly string OVERRIDE_BY_PROCEDURE_SCRIPT = "OVERRIDE_BY_PROCEDURE_SCRIPT";
    public static readonly string CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT = "CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT";
    public static readonly string OVERRIDE_BY_GOING_TO_STRETCHER = "OVERRIDE_BY_GOING_TO_STRETCHER";
    public static readonly string OVERRIDE_BY_MOVING_STRETCHER = "OVERRIDE_BY_MOVING_STRETCHER";
    public static readonly string CANCEL_OVERRIDE_BY_MOVING_STRETCHER = "CANCEL_OVERRIDE_BY_PUSHING_STRETCHER";
    public static readonly string PATIENT_RELEASED = "PATIENT_RELEASED";
    public static readonly string DOCTOR_FINISHED_PROCEDURE = "DOCTOR_FINISHED_PROCEDURE";
    public static readonly string NURSE_FINISHED_PROCEDURE = "NURSE_FINISHED_PROCEDURE";
    public static readonly string NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT = "NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT";
    public static readonly string STRETCHER_MOVE_TO_STRETCHER = "STRETCHER_MOVE_TO_STRETCHER";
    public static readonly string STRETCHER_MOVE_TO_BED = "STRETCHER_MOVE_TO_BED";
}
