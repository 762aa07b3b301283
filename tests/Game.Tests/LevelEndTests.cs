// A level that ends while a draggable panel is open: the level's end tears the game down and loads the title screen at the
// end of the frame, so the panels still open would update that frame on a hospital that is gone.
public class LevelEndTests : ErrorCapture
{
    [Fact]
    public void TheHiringPanelOpenAtTheLastTextOfTutorial4ClosesWithTheLevelAndTheTitleComesBack()
    {
        TutorialTests.StartLevel("LEVEL_TUTORIAL_04");
        for (int i = 0; i < 13; i++)
        {
            Run("click Canvas/TutorialTextBox/TutorialTextBoxNextButton");
        }
        Assert.Equal("TUTORIAL_TEXT_HOSPITALIZATION_END", TutorialController.Instance.m_state.m_currentMessageLocID);
        Run("click Canvas/DepartmentSelectionPanel/DepartmentManagementButton", "click Canvas/LogisticsPanel/DepartmentHeading/ButtonHire");
        Assert.NotNull(Program.Find("Canvas/GameUI/HiringPanel"));
        Run("click Canvas/TutorialTextBox/TutorialTextBoxNextButton", "frames 2");
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Assert.Equal("", m_errors.ToString());
    }
}
