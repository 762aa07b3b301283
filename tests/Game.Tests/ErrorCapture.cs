// Catches the console's error output in m_errors for each test, and gives the console its writers back after it: the game
// logs its errors and caught exceptions there.
public abstract class ErrorCapture : IDisposable
{
    readonly TextWriter m_stdout = Console.Out, m_stderr = Console.Error;
    protected readonly StringWriter m_errors = new StringWriter();

    protected ErrorCapture()
    {
        Console.SetError(m_errors);
    }

    public virtual void Dispose()
    {
        Console.SetOut(m_stdout);
        Console.SetError(m_stderr);
    }
}
