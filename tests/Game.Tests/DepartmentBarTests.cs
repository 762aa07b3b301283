using Solrelix;
using Xunit;
using static MainSceneTests;

public class DepartmentBarTests
{
    [Fact]
    public void TheDepartmentBarStaysAfterAPickSoAnotherDepartmentCanBePicked()
    {
        StartSandbox();
        Assert.True(Hospital.Instance.IsDepartmentSelected(0));
        // The bar's department buttons follow its add button, in the hospital's order: pick the second, then the third.
        Run("click Canvas/DepartmentSelectionPanel/PrefabButton(Clone)#3");
        Assert.True(Hospital.Instance.IsDepartmentSelected(1));
        Run("click Canvas/DepartmentSelectionPanel/PrefabButton(Clone)#4");
        Assert.True(Hospital.Instance.IsDepartmentSelected(2));
    }

    // The bar is built again for each new game; one click on its management button still opens the department card once.
    [Fact]
    public void OneClickOnTheManagementButtonOpensTheDepartmentCardOnce()
    {
        StartSandbox();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Run("click Canvas/DepartmentSelectionPanel/DepartmentManagementButton");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Single(log.ToString().Split('\n'), line => line.Contains("GAME_MODE_DEPARTMENT_CARD_OPENED"));
    }
}
