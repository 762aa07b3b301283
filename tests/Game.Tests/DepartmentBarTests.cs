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
}
