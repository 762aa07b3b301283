// The game scene (main_scene_default): what the editor's scene file would hold. s_fields lists, per class, the
// editor-set fields that the running code reads, each with the components the code looks up on it:
//   field:A+B        a child object with components A and B (every object is a UI object with a RectTransform)
//   field|x/y:A      ... and a child at x/y that the code finds by name, with A (also |x=Key:A)
//   field*N          a list or array of N such objects
//   field!           a prefab (an asset the code instantiates);  field-  an object that starts hidden
//   field@Key        ... placed under the scene object Key
//   field=Key        the scene object Key, shared by several fields; the mention that gives it components, children
//                    or a flag (written after the key: field=Key-:A) makes it, under that mention's object
//   +A               a component the class looks up on its own object;  /x:A  a child it finds by name (or that
//                    runs its own component A, as the dress code's categories, a graph or a heading)
//   *:A              every other public GameObject field: an object with A (the tutorial's covers and arrows)
// Field names drop "m_". Like the editor's serializer, public strings and lists of serializable elements start empty rather than null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly Dictionary<string, string> s_fields = new Dictionary<string, string>
    {
        ["MapEditorUIController"] = "overlayCanvas=Canvas gameUI=GameUI loadingText=LoadingText:Text loadingGauge@LoadingText:GaugeController " +
            "buildingPanel=BuildingPanel logisticsPanel=LogisticsPanel gameModePanel=GameModePanel characterPanel=CharacterPanel " +
            "departmentPanelController=DepartmentPanel hospitalManagementPanel=HospitalManagementPanel hiringPanel=HiringPanel departmentSelectionPanel=DepartmentSelectionPanel " +
            "prefabSaveMapPanel=SaveMapPanel debugInspectorController=DebugInspector-:DebugInspectorController panelConfirmAddFloor-:ConfirmNewFloorController textBalance@MainPanel:Text+Blinker " +
            "tilePanel@BuildingPanel tileColorsPanel@BuildingPanel wallPanel@BuildingPanel wallColorsPanel@BuildingPanel doorPanel@BuildingPanel " +
            "doorColorsPanel@BuildingPanel objectPanel@BuildingPanel objectColorsPanel@BuildingPanel objectBottomPanel@BuildingPanel prefabPanel@BuildingPanel " +
            "tileButtonPrefab!:Image+Button|Icon:Image+IconController|Background:Image|Text:Text wallButtonPrefab!:Image+Button|Icon:Image " +
            "doorButtonPrefab!:Image+Button|Icon:Image|Text:Text objectButtonPrefab!:Image+Button|Icon:Image|Text:Text prefabButtonPrefab!:Image+Button+PrefabRoomButtonController|Text:Text " +
            "buttonMarkFree@BuildingPanel:IconButtonController buttonMarkStaffOnly@BuildingPanel:IconButtonController buttonMarkClosed@BuildingPanel:IconButtonController " +
            "buttonDeleteDoors@BuildingPanel:IconButtonController buttonDeleteObjects@BuildingPanel:IconButtonController " +
            "buttonDeleteObjectsPrefabPanel@BuildingPanel:IconButtonController buttonDeleteRooms@BuildingPanel:IconButtonController " +
            "buttonDeleteRoomsInPrefabs@BuildingPanel:IconButtonController buttonAddFoundationWalls@BuildingPanel:IconButtonController " +
            "buttonCreateNewFloor@BuildingPanel:IconButtonController buttonCreateNewFloorBig@BuildingPanel:Button buttonPrefabSave@BuildingPanel:IconButtonController " +
            "buttonPrefabDelete@BuildingPanel:IconButtonController DEBUG_buttonDevPrefabSave@BuildingPanel:IconButtonController buttonLeft@BuildingPanel:Button " +
            "buttonRight@BuildingPanel:Button textPage@BuildingPanel:Text buttonObjectsAll@BuildingPanel:IconButtonController " +
            "buttonMarkFreeRight@LogisticsPanel:IconButtonController buttonMarkStaffOnlyRight@LogisticsPanel:IconButtonController " +
            "buttonMarkClosedRight@LogisticsPanel:IconButtonController buttonDeleteRoomsRight@LogisticsPanel:IconButtonController " +
            "buttonLogisticsSelectDepartment@LogisticsPanel:Image buttonLogisticsSelectDepartmentRight@LogisticsPanel:Image textLogisticsDepartment@LogisticsPanel:Text " +
            "panelsBlockingInput=MainPanel,GameModePanel,BuildingPanel,LogisticsPanel,CharacterPanel,DepartmentPanel,HiringPanel,HospitalManagementPanel,PatientsTable,EmployeesTable,NotificationPanel",
        ["InGameMenuController"] = "panel=Menu overlayCanvas=Canvas menuButton=MenuButton departmentSelectionPanel=DepartmentSelectionPanel " +
            "prefabNewMapPanel=NewMapPanel!:Image|ButtonOk:Button+Text+LocalizedTextController|ButtonCancel:Button+Text+LocalizedTextController|DropdownWidth:Dropdown|DropdownHeight:Dropdown|NameLimitedTextField:InputField+LimitedTextField|NameLimitedTextField/Text:Text " +
            "prefabSaveMapPanel=SaveMapPanel!:Image|ButtonOk:Button+Text|ButtonCancel:Button+Text|HeadingPanel/Text:Text|LimitedTextField=FileName:InputField+LimitedTextField|LimitedTextField/Text:Text|Files:ScrollRect|Files/List:FileList " +
            "filePanel@Menu newMapButton@Menu:Button+Text+LocalizedTextController saveButton@Menu:Button+Text+LocalizedTextController loadButton@Menu:Button+Text+LocalizedTextController saveScenarioButton@Menu:Button " +
            "loadScenarioButton@Menu:Button+Text+LocalizedTextController achievementsButton@Menu:Button+Text+LocalizedTextController exitToMenuButton@Menu:Button+Text+LocalizedTextController exitToDesktopButton@Menu:Button+Text+LocalizedTextController " +
            "keyboardLayoutButton@Menu:Button+Text+LocalizedTextController buttonBack@Menu:Button+Text+LocalizedTextController buttonAllNotificationsLog@Menu:Button+Text+LocalizedTextController buttonRestoreNotificationsToDefaults@Menu:Button+Text+LocalizedTextController " +
            "achievementsPanel=AchievementsPanel-|Scroll:ScrollRect|Scroll/List:AchievementsController keyboardLayoutPanel-:ClosablePanelController",
        ["AchievementsController"] = "achievementPanelPrefab!:AchievementPanelController parentPanel=AchievementsPanel buttonBack@AchievementsPanel:Button+Text+LocalizedTextController",
        ["AchievementPanelController"] = "icon:IconController heading:Text description:Text cover",
        ["ClosablePanelController"] = "closeButton:IconButtonController",
        ["FileList"] = "fileLabelPrefab!:Image+Button|Name:Text|Date:Text inputFileName=FileName",
        ["DebugControllerEngine"] = "buttonDebugTools=ButtonDebugTools debugPanel=DebugPanel- inspectorPanel=DebugInspector proceduresPanel- " +
            "textFPS:Text buttonTransparentWalls0:IconButtonController buttonTransparentWalls1:IconButtonController buttonTransparentWalls2:IconButtonController " +
            "buttonMemDump@DebugPanel:Button buttonMemStats@DebugPanel:Button buttonReset@DebugPanel:Button buttonResetMoney@DebugPanel:Button " +
            "buttonTime20x@DebugPanel:Button buttonTimeStep@DebugPanel:Button buttonDebugAddPatients@DebugPanel:Button " +
            "buttonDebugAddImmobilePatients@DebugPanel:Button buttonDebugAddPatient@DebugPanel:Button buttonDebugAddTestCharacter@DebugPanel:Button " +
            "buttonDeleteCharacters@DebugPanel:Button buttonDeletePatients@DebugPanel:Button buttonCleanTiles@DebugPanel:Button " +
            "button8DirMovement@DebugPanel:Button+Text buttonReloadTextures@DebugPanel:Button buttonAddFloor@DebugPanel:Button " +
            "buttonTestEvent@DebugPanel:Button buttonCollapseLow@DebugPanel:Button buttonCollapseMedium@DebugPanel:Button " +
            "buttonCollapseHigh@DebugPanel:Button buttonLockArea@DebugPanel:Button buttonUnlockArea@DebugPanel:Button buttonUnlockAll@DebugPanel:Button " +
            "buttonResetUnlocks@DebugPanel:Button buttonResetSpawnedCharacters@DebugPanel:Button buttonResetAchievementsAndStats@DebugPanel:Button " +
            "buttonShowMarkers@DebugPanel:Button",
        ["GameTimeController"] = "overlay",
        ["CameraController"] = "characterPanel=CharacterPanel",
        ["TutorialController"] = "standardUIGameTimePanel=TimePanel standardUIGameModePanel=GameModePanel schedules=SchedulePanel patientsTable=PatientsTable " +
            "tutorialTextBox=TutorialTextBox-:Text tutorialTextBoxNextButton@TutorialTextBox:Button+Text+LocalizedTextController tutorialTextBoxIcon@TutorialTextBox:IconController " +
            "tutorialTextBoxPortrait@TutorialTextBox:RawImage tutorialTextBoxName@TutorialTextBox:Text ingameTutorialTextBox=IngameTutorialTextBox-:Text " +
            "ingameTutorialTextBoxNextButton@IngameTutorialTextBox:Button+Text ingameTutorialTextBoxPreviousButton@IngameTutorialTextBox:Button+Text+LocalizedTextController " +
            "ingameTutorialTextBoxIcon@IngameTutorialTextBox:IconController ingameTutorialTextBoxCloseButton@IngameTutorialTextBox:IconButtonController " +
            "eventsPanel eventPanelPrefab!:Image|Button:Image+Button+IconButtonController|Text:Text objectivesPanel objectivePanelPrefab!:Image+Button|Icon:IconController|Text:Text " +
            "buttonTutorial=TutorialButton ingameTutorialListPanel-:TutorialInGameListController *:Image",
        ["TutorialInGameListController"] = "tutorialButtonPrefab!:Image+Button|Icon:IconController|Text:Text buttonTutorial=TutorialButton",
        ["MainPanelController"] = "timeText:Text menu=Menu- menuButton=MenuButton:IconButtonController floorUpButton:IconButtonController floorDownButton:IconButtonController " +
            "zoomInButton:IconButtonController zoomOutButton:IconButtonController transparentObjectsButton:IconButtonController " +
            "transparentWindowsButton:IconButtonController buttonTime0x@TimePanel:IconButtonController buttonTime1x@TimePanel:IconButtonController " +
            "buttonTime4x@TimePanel:IconButtonController buttonTime10x@TimePanel:IconButtonController stepOneHourButton@TimePanel:IconButtonController " +
            "panelHospitalManagement=HospitalManagementPanel buttonHospitalManagementInsurance:IconButtonController " +
            "buttonHospitalManagementDepartments:IconButtonController buttonHospitalManagementBudget:IconButtonController " +
            "buttonHospitalManagementStatistics:IconButtonController buttonHospitalManagementAmbulances:IconButtonController " +
            "buttonHospitalManagementBalanceBudget:Button buttonPatientsTable:Button+Text+LocalizedTextController buttonEmployeeTable:Button+Text+LocalizedTextController " +
            "patientsTable=PatientsTable employeesTable=EmployeesTable panelStatistics:StatisticsPanelController",
        ["StatisticsPanelController"] = "textValue:Text textTreatedPatients:Text",
        ["GameModePanelController"] = "canvasDraggablePanels=GameUI panelBuilding=BuildingPanel panelLogistics=LogisticsPanel mainPanel=MainPanel " +
            "notificationPanel=NotificationPanel buttonMenu=MenuButton buttonTutorial=TutorialButton buttonGame:IconButtonController " +
            "buttonBuilding:IconButtonController buttonLogistics:IconButtonController buttonEvents:IconButtonController buttonDebugTools=ButtonDebugTools:Button " +
            "gameModeBorder:Image mainPanelTransparent",
        ["NotificationPanelController"] = "popupPanel=PopupPanel-:PopupPanelController panel backgroundPanel clearAllButton:IconButtonController openLogButton:IconButtonController " +
            "closeLogButton:IconButtonController prefabNotificationPanel!:NotificationMessagePanelController|MainButton:Image+Button|CloseButton:IconButtonController",
        ["NotificationMessagePanelController"] = "title:Text characterName:Text icon:Image portrait:RawImage",
        ["PopupPanelController"] = "characterPanelController=CharacterPanel buttonMessageLevel:IconButtonController textMessageLevel:Text " +
            "messageLevelTooltipArea:Image+Button+HoverTooltipDelay portraitBackground portrait:Button+RawImage icon:IconController iconDepartment:IconController " +
            "buttonA:Button+Text buttonB:Button+Text buttonC:Button+Text textCharacterName:Text textMessageTitle:Text textMessage:Text",
        ["SchedulePanelController"] = "prefabPanel!|Time:Text|Text:Text hideButton:IconButtonController",
        ["TooltipManager"] = "tooltipText:TooltipText tooltipHeadingIconText:TooltipHeadingIconTextController " +
            "tooltipHeadingIconSmallText:TooltipHeadingIconSmallTextController tooltiDiagnosis:TooltipDiagnosis tooltipSymptom:TooltipSymptom " +
            "tooltipTreatment:TooltipTreatment tooltipExamination:TooltipExamination tooltipPatient:TooltipPatient tooltipStaff:TooltipStaff " +
            "tooltipRooms:TooltipRoom tooltipObject:TooltipObject tooltipWall:TooltipWall tooltipDoor:TooltipDoor tooltipFloor:TooltipFloor " +
            "tooltipPrefabObject:TooltipPrefabObject tooltipCompositeObject:TooltipCompositeObject tooltipPerks:TooltipPerks " +
            "tooltipTextList:TooltipTextList tooltiAvailabilityCheck:TooltipAvailabilityCheck tooltipDepartmentStatus:TooltipDepartmentStatus " +
            "tooltipPrestige:TooltipPrestige tooltipPrestigeDepartment:TooltipPrestigeDepartment tooltipExaminationLegend:TooltipExaminationLegend " +
            "tooltipTreatmentLegend:TooltipTreatmentLegend tooltipSymptomLegend:TooltipSymptomLegend",
        ["TooltipText"] = "+Text",
        ["TooltipHeadingIconTextController"] = "textHeading:Text textMain:Text icon:Image",
        ["TooltipHeadingIconSmallTextController"] = "textHeading:Text textMain:Text icon:Image",
        ["TooltipDiagnosis"] = "textHeading:Text textMain:Text textDepartementName:Text textProbability:Text textCost:Text costSign:Text " +
            "texTreatementName:Text diagnosisIcon:Image departementsIcon:Image insuranceIcon:Image treatementIcon:Image",
        ["TooltipSymptom"] = "textHeading:Text textMain:Text textHazard:Text mobilityText:Text textExamination:Text textTreatement:Text " +
            "symptomIcon:Image hazardIcon:Image examinationIcon:Image treatementIcon:Image",
        ["TooltipTreatment"] = "textHeading:Text textMain:Text discomfortLabel:Text discomfortText:Text treatmentIcon:Image",
        ["TooltipExamination"] = "textHeading:Text textMain:Text discomfortLabel:Text discomfortText:Text examinationIcon:Image",
        ["TooltipPatient"] = "textPatientName:Text textDiagnosis:Text textHazard:Text textGender:Text textAge:Text textDepartementName:Text " +
            "textInsurance:Text textCost:Text patientIcon:RawImage diagnosisIcon:Image hazardIcon:Image departementsIcon:Image gaugeSatisfaction:GaugeIconsController",
        ["TooltipStaff"] = "textStaffName:Text textSpecialization1:Text textSpecialization2:Text textOccupation:Text textSalary:Text staffIcon:RawImage " +
            "shiftIcon:Image specializationIcon1:Image specializationIcon2:Image departementsIcon:Image gaugeSatisfaction:GaugeIconsController " +
            "gaugeLevelDoctor:GaugeIconsController gaugeLevelNurse:GaugeIconsController gaugeLevelLabSpecialist:GaugeIconsController gaugeLevelJanitor:GaugeIconsController",
        ["TooltipRoom"] = "textRoomName:Text textMain:Text",
        ["TooltipObject"] = "objectName:Text textMain:Text",
        ["TooltipWall"] = "wallName:Text textMain:Text",
        ["TooltipDoor"] = "doorName:Text textMain:Text",
        ["TooltipFloor"] = "floorName:Text textMain:Text",
        ["TooltipPrefabObject"] = "prefabObjectName:Text textMain:Text",
        ["TooltipCompositeObject"] = "compositeObjectName:Text textMain:Text",
        ["TooltipPerks"] = "textHeading:Text textMain:Text icon:Image",
        ["TooltipTextList"] = "textHeading:Text textMain:Text textList:Text icon:Image",
        ["TooltipAvailabilityCheck"] = "textHeading:Text textMain:Text icon:Image",
        ["TooltipDepartmentStatus"] = "outpatientEquipmentCheckbox:IconController outpatientStaffCheckbox:IconController hospitalizationEquipmentCheckbox:IconController " +
            "hospitalizationDayShiftCheckbox:IconController hospitalizationNightShiftCheckbox:IconController hospitalizationStretchersCheckbox:IconController",
        ["TooltipPrestige"] = "textHeading:Text pretigeTodayText:Text pretigeTodayPercentText:Text pretigeYesterdayText:Text pretigeYesterdayPercentText:Text " +
            "textMain:Text eventBonusText:Text eventBonusSignsText:Text moneyBonusText:Text moneyBonusSignsText:Text patientsIntakeText:Text " +
            "patientsIntakePercentText:Text insurancePaymentText:Text insurancePaymentPercentText:Text icon:Image overallGaugeStars:GaugeIconsController " +
            "prestigeNameGauge*5:PrestigeNameGaugeController",
        ["PrestigeNameGaugeController"] = "iconNone prestigeGauge:GaugeIconsController textName:Text",
        ["TooltipPrestigeDepartment"] = "textHeading:Text textMain:Text icon:Image textTemp:Text overallGaugeStars:GaugeIconsController",
        ["TooltipExaminationLegend"] = "textHeading:Text availableIcon:Image notAvailableIcon:Image inProgress:Image finishedNothing:Image finishedFound:Image " +
            "availableText:Text notAvailableText:Text inProgressText:Text finishedNothingText:Text finishedFoundText:Text",
        ["TooltipTreatmentLegend"] = "textHeading:Text availableIcon:Image notAvailableIcon:Image inProgress:Image finished:Image " +
            "availableText:Text notAvailableText:Text inProgressText:Text finishedText:Text",
        ["TooltipSymptomLegend"] = "textHeading:Text collapseIcon:Image highIcon:Image mediumIcon:Image lowIcon:Image suppressedIcon:Image " +
            "hiddenText:Text collapseText:Text highText:Text mediumText:Text lowIconText:Text suppressedText:Text",
        ["PortraitManager"] = "cameraPrefab!:Camera",
        ["UIManager"] = "canvases=Canvas",
        ["LogisticsUIController"] = "canvas=WorkspacePanels characterCard=CharacterPanel employeeTable=EmployeesTable selectCharactersPanel-:SelectCharacterFloatingController " +
            "buttonDayShift@LogisticsPanel:IconButtonController buttonNightShift@LogisticsPanel:IconButtonController prefabLogisticsAnchor! " +
            "prefabLogisticsWorkspacePanel!:LogisticsWorkspacePanelController prefabLogisticsBedPanel!:LogisticsWorkspacePanelController+Text " +
            "prefabLogisticsTextPanel!:LogisticsWorkspacePanelController+Text",
        ["LogisticsWorkspacePanelController"] = "+HoverTooltipDelay portrait:RawImage icon:IconController name:Text button:Button panelButtons " +
            "buttonAssign:Image+Button+IconButtonController",
        ["SelectDepartmentIconPanelController"] = "mainPanel=DepartmentSelectionPanel prefabButton!:Image+Button prefabNewDepartmentPanel=NewDepartmentPanel-:CreateDepartmentPanelController " +
            "departmentManagementButton:Image+Button+HoverTooltipDelay",
        ["IconController"] = "+Image",
        ["IconButtonController"] = "+Image +Button",
        ["GaugeController"] = "gaugePanel gaugeText:Text",
        ["GaugeIconsController"] = "gaugeTopLayer:Image",
        ["GaugeCircularController"] = "+Button gaugeIcon:Image gaugeText:Text",
        ["DebugInspectorController"] = "text:Text prefabButton!:Button+Text",
        ["ButtonGroupPanelController"] = "buttonBackgrounds*4",
        ["ConfirmNewFloorController"] = "copyTilesCheckbox:IconButtonController copyWallsCheckbox:IconButtonController cancelButton:Button+Text+LocalizedTextController confirmButton:Button+Text+LocalizedTextController",
        ["BuildingPanelController"] = "+ButtonGroupPanelController panelTime=TimePanel panelDayNight panelWallsFloors panelFoundations panelFloors panelWalls panelDoors panelObjects " +
            "panelPrefabs:ButtonGroupPanelController panelObjectFilters:ButtonGroupPanelController panelCategoryFilters textStatusBar:Text+Blinker+IconController " +
            "buttonFoundations:IconButtonController buttonFoundationsCreate:IconButtonController buttonFoundationsCreateBig:Button " +
            "buttonFoundationsRemoveWalls:IconButtonController buttonFloorWalls:IconButtonController buttonWalls:IconButtonController " +
            "buttonWallsBottom:IconButtonController buttonWallsRectangle:IconButtonController buttonDeleteWalls:IconButtonController " +
            "buttonDeleteWallsRectangle:IconButtonController buttonFloors:IconButtonController buttonPillars:IconButtonController " +
            "buttonElevators:IconButtonController buttonAmbulances:IconButtonController buttonDecals:IconButtonController buttonDoors:IconButtonController " +
            "buttonObjects:IconButtonController buttonPrefabPlace:IconButtonController buttonPrefabsSavedUser:IconButtonController " +
            "buttonPrefabsSavedDev:IconButtonController buttonPrefabCreate:IconButtonController buttonsBulldoze*2:IconButtonController " +
            "buttonsBulldozeFoundations:IconButtonController buttonBackgrounds*5 wallButtonBackgrounds*5 " +
            "foundationsButtonBackgrounds*4 floorButtonBackgrounds*2 doorButtonBackgrounds*2 objectButtonBackgrounds*2",
        ["DepartmentManagementLogisticsHybridController"] = "tablePatients=PatientsTable tableStaff=EmployeesTable panelRight panelStatistics panelBottom " +
            "panelClinic panelHospitalization staffClinicPanel staffHospitalizationPanel staffHospitalizationPanelNight roomPanelClinic roomPanelHospitalization " +
            "roomsLockedClinicText:Text+LocalizedTextController roomsLockedHospitalizationText:Text+LocalizedTextController confirmCloseDepartmentPanel-:ConfirmCloseDepartmentController techTreePanel-:DependencyTreePanelController dressCodePanel-:DressCodePanelController " +
            "openHiringPanelButton:IconButtonController techTreeButton:IconButtonController dressCodeButton:IconButtonController " +
            "closeDepartmentButton:IconButtonController statisticsPanel:StatisticsPanelController patientsGaugeWaiting:GaugeController " +
            "patientsGaugeNormal:GaugeController patientsGaugeHigh:GaugeController patientsGaugeDead:GaugeController buttonCertainty:IconButtonController " +
            "textCertainty:Text chiefDoctorSegmentStatic:Button+SegmentController selectChiefDoctorPanel-:SelectCharacterFloatingController " +
            "validityIconDepartment:HoverTooltipDelay+IconController validityIconClinicRooms:HoverTooltipDelay+IconController " +
            "validityIconClinicStaff:HoverTooltipDelay+IconController validityIconHospitalization:HoverTooltipDelay+IconController " +
            "validityIconHospitalizationRooms:HoverTooltipDelay+IconController validityIconHospitalizationStaff:HoverTooltipDelay+IconController " +
            "validityIconHospitalizationStaffNight:HoverTooltipDelay+IconController buttonTablePatients:IconButtonController " +
            "buttonTableStaffClinic:IconButtonController buttonTableStaffHospitalization:IconButtonController " +
            "buttonTableStaffHospitalizationNight:IconButtonController buttonPrefabsLeft:IconButtonController buttonPrefabsRight:IconButtonController " +
            "/DepartmentHeading:DepartmentHeadingController",
        ["ConfirmCloseDepartmentController"] = "cancelButton:Button+Text+LocalizedTextController confirmButton:Button+Text+LocalizedTextController",
        ["DependencyTreePanelController"] = "closeButton:IconButtonController",
        ["RoomItemController"] = "icon:IconController text:Text",
        ["DressCodePanelController"] = "closeButton:IconButtonController departmentIcon:IconController textDepartmentName:Text " +
            "/DoctorsClinic:DressCodeCategoryPanelController /DoctorsOnCall:DressCodeCategoryPanelController /Surgery:DressCodeCategoryPanelController " +
            "/Nurses:DressCodeCategoryPanelController /Technologists:DressCodeCategoryPanelController /Janitors:DressCodeCategoryPanelController",
        ["DressCodeCategoryPanelController"] = "colorButtons*4:IconButtonController text:Text image:Image",
        ["DepartmentHeadingController"] = "buttonHire:IconButtonController hiringPanel=HiringPanel buttonBudget:IconButtonController " +
            "panelHospitalManagement=HospitalManagementPanel panelStatistics:StatisticsPanelController",
        ["HospitalManagementPanelController"] = "panel panelStatistics:StatisticsPanelController textHospitalName:Text textCurrentSheet:Text " +
            "closeButton:IconButtonController tabDepartments:HospitalManagementDepartmentsController tabInsurance:HospitalManagementInsuranceController " +
            "tabStatistics:HospitalManagementStatisticsController tabBudget:HospitalManagementBudgetController tabAmbulances:HospitalManagementAmbulancesController " +
            "tabButtonDepartments:IconButtonController tabButtonInsurance:IconButtonController tabButtonStatistics:IconButtonController " +
            "tabButtonBudget:IconButtonController tabButtonAmbulances:IconButtonController nameHospitalButton:IconButtonController " +
            "nameHospitalPanel-:EditTextPanelController",
        ["HospitalManagementStatisticsController"] = "textStatistics:Text textStatisticsDay:Text /ProfitGraph:UILineRenderer+ProfitGraphController " +
            "/PatientGraph:UILineRenderer+PatientGraphController /PatientGraphTreated:UILineRenderer+PatientGraphController /StaffGraph:StaffGraphController " +
            "/PatientCircularGraph:PatientCircularGraphController",
        ["StaffGraphController"] = "graphCircularDoctors:Image graphCircularNurses:Image graphCircularLab:Image graphCircularJanitors:Image textTotalCount:Text",
        ["PatientCircularGraphController"] = "graphCircularWaiting:Image graphCircularHospitalized:Image textTotalCount:Text",
        ["HospitalManagementDepartmentsController"] = "separator tutorialCoverForDepartments prefabDepartmentPanel!:HospitalManagementDepartmentInfoController " +
            "prefabDepartmentPanelAdd!:HospitalManagementNewDepartmentController",
        ["HospitalManagementDepartmentInfoController"] = "icon:IconButtonController name:Text textProfit:Text textCured:Text textDoctors:Text " +
            "textHospitalized:Text deleteButton:IconButtonController validationIcon:HoverTooltipDelay+IconController gaugeStars:GaugeIconsController+HoverTooltipDelay",
        ["HospitalManagementNewDepartmentController"] = "icon:IconButtonController name:Text specialization1:Image specialization2:Image " +
            "buttonAdd:IconButtonController diagnosis*3:Image+HoverTooltipDelay examinations*3:Image+HoverTooltipDelay treatments*3:Image+HoverTooltipDelay",
        ["HospitalManagementInsuranceController"] = "tutorialCoverForInsurance prefabInsuranceCompanyPanel!:HospitalManagementInsuranceCompanyController",
        ["HospitalManagementInsuranceCompanyController"] = "icon:IconButtonController textName:Text textTrauma:Text textDiseases:Text " +
            "iconTrauma:IconButtonController iconDiseases:IconButtonController textIncoming:Text textIncomingLabel:Text textObjectiveLabel:Text " +
            "textUnlockObjectiveLabel:Text textRewardLabel:Text textUnlockObjective:Text textObjective:Text textReward:Text textCoverCostPercent:Text " +
            "buttonAddRemove:IconButtonController",
        ["HospitalManagementBudgetController"] = "prefabPanel!:HospitalManagementDepartmentBudget textLoan:Text textInterest:Text " +
            "buttonIncreaseLoan:IconButtonController buttonDecreaseLoan:IconButtonController textIncomePatientsClinic:Text " +
            "textIncomePatientsHospitalization:Text textWagesClinic:Text textWagesHospitalization:Text textTotal:Text textBuilding:Text " +
            "textEvents:Text textAmbulances:Text textOther:Text textTotalEverything:Text buttonPreviousDay:Button buttonNextDay:Button todayYesterdayText:Text",
        ["HospitalManagementDepartmentBudget"] = "icon:IconController textIncomePatientsClinic:Text textIncomePatientsHospitalization:Text " +
            "textIncomeOther:Text textWagesClinic:Text textWagesHospitalization:Text textTotal:Text",
        ["HospitalManagementAmbulancesController"] = "tutorialCoverForAmbulances tutorialCoverForChallengeAmbulances " +
            "prefabPanel!:HospitalManagementAmbulanceController",
        ["HospitalManagementAmbulanceController"] = "textName:Text textMaintenance:Text textCalls:Text buttonAddRemove:IconButtonController",
        ["EditTextPanelController"] = "+InputField buttonConfirm:Button+Text+LocalizedTextController buttonCancel:Button+Text+LocalizedTextController text:Text",
        ["EditNamePanelController"] = "buttonConfirm:Button+Text+LocalizedTextController buttonCancel:Button+Text+LocalizedTextController textName:InputField|Placeholder:Text|Text:Text " +
            "textLastName:InputField|Placeholder:Text|Text:Text",
        ["CharacterPanelController"] = "+PersonalInfoPanelController patientsTable=PatientsTable patientPanel:CharacterPanelPatientPanelController " +
            "employeePanel:CharacterPanelPatientsPanelController+CharacterPanelRolesPanelController+CharacterPanelSkillPanelController+CharacterPanelWorkPanelController " +
            "perkPanel:PerkPanelController buttonClose:IconButtonController name:Text status:Text portraitPanel:RawImage " +
            "satisfactionGauge:GaugeIconsController buttonDismiss:IconButtonController buttonGoTo:Button+HoverTooltipDelay " +
            "buttonAssignWorkspace:IconButtonController buttonSwtichShift:IconButtonController buttonFollow:IconButtonController iconReferral iconCritical " +
            "buttonOpenPatientsTable:IconButtonController buttonAssignToDepartment:IconButtonController " +
            "assignToDepartmentPanel-:SelectDepartmentFloatingController buttonSelectDepartmentSmall:IconButtonController panelDisabled selectDoctorPanel " +
            "nameCharacterPanel-:EditNamePanelController nameCharacterButton:IconButtonController prefabTabButton!:Button|BackgroundSelected:Image|Background:Image|Portrait:RawImage|Text:Text|CloseButton:IconButtonController",
        ["PersonalInfoPanelController"] = "patientPersonalInfoPanel nameText:Text genderageText:Text occupationText:Text insuranceText:Text balanceText:Text " +
            "employeePersonalInfoPanel employeeGenderageText:Text employeeOccupationText:Text employeeSalaryText:Text employeeEmployedText:Text " +
            "needGaugeHunger:GaugeIconsController+HoverTooltipDelay needGaugeBladder:GaugeIconsController+HoverTooltipDelay " +
            "needGaugeRest:GaugeIconsController+HoverTooltipDelay needGaugeDiscomfort:GaugeIconsController+HoverTooltipDelay " +
            "needGaugeSatisfaction:GaugeIconsController+HoverTooltipDelay buttonFavoritePatient:IconButtonController textFavoritePatient:Text " +
            "iconFavoritePatient:IconButtonController buttonFavoriteEmployee:IconButtonController iconFavoriteEmployee:IconButtonController",
        ["CharacterPanelPatientPanelController"] = "symptomsPanel:SegmentController diagnosisDoctorStaticSegment:SegmentController " +
            "diagnosisPossibleStaticSegment:DiagnosisPanelController availableExaminationsStaticSegment:SegmentController " +
            "activeExaminationsStaticSegment:SegmentController availableTreatmentsStaticSegment:SegmentController activeTreatmentsStaticSegment:SegmentController " +
            "diagnosesListButton:IconButtonController symptomsListButton:IconButtonController diagnosesTable-:DiagnosesTable symptomsTable-:SymptomsTable " +
            "buttonPriority:Image+Button+HoverTooltipDelay|Text:Text buttonSendToAnotherHospital:IconButtonController " +
            "buttonAssignToDepartmentSmall:IconButtonController employeesTable=EmployeesTable buttonDoctorsTable:Button " +
            "bookarkedPatientsTable-:PatientsTable buttonOpenBookmarkedPatientsTable:IconButtonController examinationLegend:HoverTooltipDelay " +
            "treatmentLegend:HoverTooltipDelay symptomLegend:HoverTooltipDelay",
        ["CharacterPanelSkillPanelController"] = "levelSegmentStatic:SegmentController qualificationsSegmentStatic:SegmentController " +
            "specializationsSegmentStatic:SegmentController selectFirstSpecializationPanel-:SelectSpecializationFloatingController " +
            "selectSecondSpecializationPanel-:SelectSpecializationFloatingController",
        ["CharacterPanelWorkPanelController"] = "supervisorSegmentStatic:SegmentController",
        ["CharacterPanelRolesPanelController"] = "rolesSegmentStatic:SegmentController",
        ["CharacterPanelPatientsPanelController"] = "allPatientsSegmentStatic:SegmentController",
        ["PerkPanelController"] = "hiddenPerkText:Text hiddenPerkIcon:Image",
        ["SegmentController"] = "heading:Text leftArrowButton:Button rightArrowButton:Button",
        ["SelectDepartmentFloatingController"] = "prefabButton!:Image+Button+HoverTooltipDelay departmentTable=DepartmentTable",
        ["SelectCharacterFloatingController"] = "table=EmployeesTable prefabPortraitButton!:Button+PortraitPanelController|Portrait:RawImage prefabIconButton!:Image+Button",
        ["PortraitPanelController"] = "extraInfoIcon:IconController",
        ["DepartmentPanelController"] = "characterPanelController=CharacterPanel patientsTable=PatientsTable employeesTable=EmployeesTable mainPanel " +
            "closeButton:IconButtonController departmentName:Text departmentStatusText:Text selectDepartmentButton:Image+Button+HoverTooltipDelay " +
            "selectDepartmentPanel-:SelectDepartmentFloatingController selectDoctorPanel-:SelectCharacterFloatingController " +
            "selectNursePanel-:SelectCharacterFloatingController employeesPanelSegmented:DepartmentEmployeePanelController " +
            "employeesPanelEmployeeTableButtonAll:Button patientsPanelSegmented:DepartmentPatientPanelController patientsPanelPatientsTableButton:Button " +
            "roomsPanel:DepartmentRoomPanelController validationPanel:DepartmentValidationPanel nameDepartmentButton:IconButtonController " +
            "nameDepartmentPanel-:EditTextPanelController closeDepartmentButton:IconButtonController",
        ["DepartmentEmployeePanelController"] = "certaintyPanelCertaintyGauge:GaugeCircularController needsPanelGaugeHunger:GaugeIconsController " +
            "needsPanelGaugeBladder:GaugeIconsController needsPanelGaugeRest:GaugeIconsController needsPanelGaugeSatisfaction:GaugeIconsController " +
            "chiefDoctorSegmentStatic:SegmentController chiefNurseSegmentStatic:SegmentController certaintySegmentStatic:HoverTooltipDelay " +
            "selectChiefDoctorPanel selectChiefNursePanel",
        ["DepartmentPatientPanelController"] = "needsPanelGaugeHunger:GaugeIconsController needsPanelGaugeBladder:GaugeIconsController " +
            "needsPanelGaugeDiscomfort:GaugeIconsController needsPanelGaugeSatisfaction:GaugeIconsController " +
            "mostCriticalPatientSegmentObjectStatic:SegmentController mostAngryPatientSegmentObjectStatic:SegmentController " +
            "mostHappyPatientSegmentObjectStatic:SegmentController",
        ["DepartmentRoomPanelController"] = "existingRoomsObjectStatic:SegmentController missingRoomsObjectStatic:SegmentController optionalRoomsObjectStatic:SegmentController",
        ["DepartmentValidationPanel"] = "clinicSegmentStatic:SegmentController hospitalizationSegmentStatic:SegmentController surgerySegmentStatic:SegmentController",
        ["DiagnosisPanelController"] = "doctorSegmentStatic:SegmentController finalDiagnosisSegmentStatic:SegmentController " +
            "possibleDiagnosesSegmentStatic:SegmentController tableDoctors=EmployeesTable buttonGoToDoctor:IconButtonController selectDoctorPanel-:SelectCharacterFloatingController",
        ["PatientsTable"] = "/Heading:Image /Heading/Text:Text /Heading/ClosePanelButton:IconButtonController characterPanelController=CharacterPanel buttonHospitalized:IconButtonController " +
            "buttonClinicPatients:IconButtonController buttonBookedMarked:IconButtonController buttonUntreated:IconButtonController buttonAll:IconButtonController",
        ["EmployeesTable"] = "/Heading:Image /Heading/Text:Text /Heading/ClosePanelButton:IconButtonController characterPanelController=CharacterPanel",
        ["SelectSpecializationFloatingController"] = "prefabButton!:Image+Button",
        ["DepartmentTable"] = "/Heading:Image /Heading/Text:Text /Heading/ClosePanelButton:IconButtonController",
        ["CreateDepartmentPanelController"] = "mainPanel closeButton:Button+Text+LocalizedTextController prefabButton!:Image+Button|Text:Text",
        ["BookmarkedCharacterPanelController"] = "prefabPortraitButton!:Button+RawImage characterPanel=CharacterPanel",
        ["PrefabRoomButtonController"] = "iconMainPreview:Image iconLock",
        ["FilterButtonController"] = "+IconButtonController",
        ["DepartmentSwitcher"] = "+Button",
        ["DiagnosesTable"] = "/Heading:Image /Heading/Text:Text /Heading/ClosePanelButton:IconButtonController",
        ["SymptomsTable"] = "/Heading:Image /Heading/Text:Text /Heading/ClosePanelButton:IconButtonController",
        ["SegmentItemPercentageController"] = "+Image icon:Image textValue:Text textPercentage:Text",
        ["SegmentItemIconTextTextIconController"] = "icon:Image textName:Text textValue:Text",
        ["SkillLevelSegmentController"] = "icon:Image nameText:Text levelProgressGauge:GaugeController",
        ["DraggablePanelController"] = "buttonPin:IconButtonController",
        ["HiringPanelController"] = "+DraggablePanelController panel=HiringPanel buttonDoctors:IconButtonController buttonNurses:IconButtonController " +
            "buttonLabSpecialists:IconButtonController buttonJanitors:IconButtonController buttonDayShift:IconButtonController " +
            "buttonNightShift:IconButtonController textRequiredSkillLabel:Text+LocalizedTextController textRequiredSkill:Text+Blinker iconRequiredSkill:IconController " +
            "buttonSelectDepartment:Image+Button panelSelectDepartment-:SelectDepartmentFloatingController textDepartmentName:Text " +
            "buttonClose:IconButtonController buttonReroll:IconButtonController buttonUncoverPerks:IconButtonController textStatisticsDoctors:Text " +
            "textStatisticsNurses:Text textStatisticsSpecialists:Text textStatisticsJanitors:Text tutorialCoverForHiring " +
            "personalInfoPanelPrefab!:HiringCardCharacterPanelController",
        ["HiringCardCharacterPanelController"] = "+Image employeePersonalInfoPanel employeeNameText:Text employeeGenderageText:Text " +
            "employeeOccupationText:Text employeeSalaryText:Text portrait:RawImage skill01Icon:Image+HoverTooltipDelay skill01Text:Text+HoverTooltipDelay " +
            "skill02Icon:Image+HoverTooltipDelay skill02Text:Text+HoverTooltipDelay specialization01Icon:Image+HoverTooltipDelay " +
            "specialization01Text:Text+HoverTooltipDelay specialization02Icon:Image+HoverTooltipDelay specialization02Text:Text+HoverTooltipDelay " +
            "levelGaugeDoctors:GaugeIconsController levelGaugeNurses:GaugeIconsController levelGaugeTechnologosts:GaugeIconsController " +
            "levelGaugeJanitors:GaugeIconsController perkPanel:PerkPanelController buttonHire:Button+Text+LocalizedTextController",
    };

    // Editor-set values of the scene's components, by class: the scene's segments are static ones, the UI level is set
    // one step before the level a build starts at, and the department bar has its add button. "Class.field" (or "Class.Child"
    // for a /Child entry) gives the values of that object, set on whichever of its components has each: the item type of a
    // segment, the category of a dress code, the treated-only patient graph, a static label's text and an icon button's tooltip.
    static readonly Dictionary<string, string> s_values = new Dictionary<string, string>
    {
        ["SegmentController"] = "staticSegmentSpan=3",
        ["GameModePanelController"] = "UILevel=DEBUG",
        ["SelectDepartmentIconPanelController"] = "createAddDepartmentButton=true",
        ["InGameMenuController.newMapButton"] = "textLocalizationID=MENU_NEW_MAP",
        ["InGameMenuController.saveButton"] = "textLocalizationID=MENU_SAVE_GAME",
        ["InGameMenuController.loadButton"] = "textLocalizationID=LOAD_MAIN_MENU",
        ["InGameMenuController.loadScenarioButton"] = "textLocalizationID=MENU_LOAD_SCENARIO",
        ["InGameMenuController.achievementsButton"] = "textLocalizationID=MENU_ACHIEVEMENTS",
        ["InGameMenuController.exitToMenuButton"] = "textLocalizationID=MENU_EXIT_TO_MENU",
        ["InGameMenuController.exitToDesktopButton"] = "textLocalizationID=MENU_EXIT_TO_DESKTOP",
        ["InGameMenuController.keyboardLayoutButton"] = "textLocalizationID=MENU_KEYBOARD_LAYOUT",
        ["InGameMenuController.buttonBack"] = "textLocalizationID=BACK",
        ["InGameMenuController.buttonAllNotificationsLog"] = "textLocalizationID=MENU_ALL_NOTIFICATIONS_TO_LOG",
        ["InGameMenuController.buttonRestoreNotificationsToDefaults"] = "textLocalizationID=MENU_RESTORE_NOTIFICATIONS",
        ["AchievementsController.buttonBack"] = "textLocalizationID=BACK",
        ["TutorialController.tutorialTextBoxNextButton"] = "textLocalizationID=BUTTON_NEXT",
        ["TutorialController.ingameTutorialTextBoxPreviousButton"] = "textLocalizationID=BUTTON_PREVIOUS",
        ["MainPanelController.buttonPatientsTable"] = "textLocalizationID=MAIN_PANEL_PATIENTS",
        ["MainPanelController.buttonEmployeeTable"] = "textLocalizationID=MAIN_PANEL_STAFF",
        ["ConfirmNewFloorController.cancelButton"] = "textLocalizationID=CANCEL",
        ["ConfirmNewFloorController.confirmButton"] = "textLocalizationID=BUTTON_CONFIRM",
        ["ConfirmCloseDepartmentController.cancelButton"] = "textLocalizationID=CANCEL",
        ["ConfirmCloseDepartmentController.confirmButton"] = "textLocalizationID=BUTTON_CONFIRM",
        ["EditTextPanelController.buttonConfirm"] = "textLocalizationID=BUTTON_CONFIRM",
        ["EditTextPanelController.buttonCancel"] = "textLocalizationID=CANCEL",
        ["EditNamePanelController.buttonConfirm"] = "textLocalizationID=BUTTON_CONFIRM",
        ["EditNamePanelController.buttonCancel"] = "textLocalizationID=CANCEL",
        ["CreateDepartmentPanelController.closeButton"] = "textLocalizationID=BUTTON_CLOSE",
        ["HiringCardCharacterPanelController.buttonHire"] = "textLocalizationID=BUTTON_HIRE",
        ["DepartmentManagementLogisticsHybridController.roomsLockedClinicText"] = "textLocalizationID=ROOMS_LOCKED_CLINIC",
        ["DepartmentManagementLogisticsHybridController.roomsLockedHospitalizationText"] = "textLocalizationID=ROOMS_LOCKED_HOSPITALIZATION",
        ["HiringPanelController.textRequiredSkillLabel"] = "textLocalizationID=HIRING_REQUIRED_SKILL",
        ["MainPanelController.menuButton"] = "toolTipTextLocalizationID=TOOLTIP_MENU",
        ["MainPanelController.floorUpButton"] = "toolTipTextLocalizationID=TOOLTIP_FLOOR_UP",
        ["MainPanelController.floorDownButton"] = "toolTipTextLocalizationID=TOOLTIP_FLOOR_DOWN",
        ["MainPanelController.zoomInButton"] = "toolTipTextLocalizationID=TOOLTIP_ZOOM_IN",
        ["MainPanelController.zoomOutButton"] = "toolTipTextLocalizationID=TOOLTIP_ZOOM_OUT",
        ["MainPanelController.transparentObjectsButton"] = "toolTipTextLocalizationID=TOOLTIP_TRANSPARENT_OBJECTS",
        ["MainPanelController.transparentWindowsButton"] = "toolTipTextLocalizationID=TOOLTIP_TRANSPARENT_WINDOWS",
        ["MainPanelController.buttonTime0x"] = "toolTipTextLocalizationID=TOOLTIP_TIME_PAUSE",
        ["MainPanelController.buttonTime1x"] = "toolTipTextLocalizationID=TOOLTIP_TIME_NORMAL",
        ["MainPanelController.buttonTime4x"] = "toolTipTextLocalizationID=TOOLTIP_TIME_FAST",
        ["MainPanelController.buttonTime10x"] = "toolTipTextLocalizationID=TOOLTIP_TIME_FASTEST",
        ["MainPanelController.stepOneHourButton"] = "toolTipTextLocalizationID=TOOLTIP_TIME_SKIP_NIGHT",
        ["MainPanelController.buttonHospitalManagementInsurance"] = "toolTipTextLocalizationID=INSURANCE",
        ["MainPanelController.buttonHospitalManagementDepartments"] = "toolTipTextLocalizationID=DEPARTMENTS",
        ["MainPanelController.buttonHospitalManagementBudget"] = "toolTipTextLocalizationID=BUDGET",
        ["MainPanelController.buttonHospitalManagementStatistics"] = "toolTipTextLocalizationID=STATISTICS",
        ["MainPanelController.buttonHospitalManagementAmbulances"] = "toolTipTextLocalizationID=AMBULANCES",
        ["GameModePanelController.buttonGame"] = "toolTipTextLocalizationID=TOOLTIP_MODE_GAME",
        ["GameModePanelController.buttonBuilding"] = "toolTipTextLocalizationID=TOOLTIP_MODE_BUILDING",
        ["GameModePanelController.buttonLogistics"] = "toolTipTextLocalizationID=TOOLTIP_MODE_LOGISTICS",
        ["GameModePanelController.buttonEvents"] = "toolTipTextLocalizationID=TOOLTIP_MODE_EVENTS",
        ["DebugControllerEngine.buttonTransparentWalls0"] = "toolTipTextLocalizationID=TOOLTIP_WALLS_CUT",
        ["DebugControllerEngine.buttonTransparentWalls1"] = "toolTipTextLocalizationID=TOOLTIP_WALLS_AUTO",
        ["DebugControllerEngine.buttonTransparentWalls2"] = "toolTipTextLocalizationID=TOOLTIP_WALLS_UP",
        ["NotificationPanelController.clearAllButton"] = "toolTipTextLocalizationID=TOOLTIP_NOTIFICATIONS_CLEAR_ALL",
        ["NotificationPanelController.openLogButton"] = "toolTipTextLocalizationID=TOOLTIP_NOTIFICATIONS_OPEN_LOG",
        ["NotificationPanelController.closeLogButton"] = "toolTipTextLocalizationID=TOOLTIP_NOTIFICATIONS_CLOSE_LOG",
        ["PopupPanelController.buttonMessageLevel"] = "toolTipTextLocalizationID=TOOLTIP_NOTIFICATION_LEVEL",
        ["SchedulePanelController.hideButton"] = "toolTipTextLocalizationID=TOOLTIP_SCHEDULE_HIDE",
        ["TutorialController.ingameTutorialTextBoxCloseButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["ClosablePanelController.closeButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["MapEditorUIController.buttonMarkFree"] = "toolTipTextLocalizationID=TOOLTIP_ROOM_ACCESS_FREE",
        ["MapEditorUIController.buttonMarkStaffOnly"] = "toolTipTextLocalizationID=TOOLTIP_ROOM_ACCESS_STAFF_ONLY",
        ["MapEditorUIController.buttonMarkClosed"] = "toolTipTextLocalizationID=TOOLTIP_ROOM_ACCESS_CLOSED",
        ["MapEditorUIController.buttonDeleteDoors"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_DOORS",
        ["MapEditorUIController.buttonDeleteObjects"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_OBJECTS",
        ["MapEditorUIController.buttonDeleteObjectsPrefabPanel"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_OBJECTS",
        ["MapEditorUIController.buttonDeleteRooms"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_ROOMS",
        ["MapEditorUIController.buttonDeleteRoomsInPrefabs"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_ROOMS",
        ["MapEditorUIController.buttonAddFoundationWalls"] = "toolTipTextLocalizationID=TOOLTIP_FOUNDATION_WALLS",
        ["MapEditorUIController.buttonCreateNewFloor"] = "toolTipTextLocalizationID=TOOLTIP_NEW_FLOOR",
        ["MapEditorUIController.buttonPrefabSave"] = "toolTipTextLocalizationID=TOOLTIP_PREFAB_SAVE",
        ["MapEditorUIController.buttonPrefabDelete"] = "toolTipTextLocalizationID=TOOLTIP_PREFAB_DELETE",
        ["MapEditorUIController.DEBUG_buttonDevPrefabSave"] = "toolTipTextLocalizationID=TOOLTIP_PREFAB_SAVE_DEV",
        ["MapEditorUIController.buttonObjectsAll"] = "toolTipTextLocalizationID=TOOLTIP_OBJECTS_ALL",
        ["MapEditorUIController.buttonMarkFreeRight"] = "toolTipTextLocalizationID=TOOLTIP_ROOM_ACCESS_FREE",
        ["MapEditorUIController.buttonMarkStaffOnlyRight"] = "toolTipTextLocalizationID=TOOLTIP_ROOM_ACCESS_STAFF_ONLY",
        ["MapEditorUIController.buttonMarkClosedRight"] = "toolTipTextLocalizationID=TOOLTIP_ROOM_ACCESS_CLOSED",
        ["MapEditorUIController.buttonDeleteRoomsRight"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_ROOMS",
        ["LogisticsUIController.buttonDayShift"] = "toolTipTextLocalizationID=TOOLTIP_SHIFT_DAY",
        ["LogisticsUIController.buttonNightShift"] = "toolTipTextLocalizationID=TOOLTIP_SHIFT_NIGHT",
        ["LogisticsWorkspacePanelController.buttonAssign"] = "toolTipTextLocalizationID=TOOLTIP_ASSIGN_STAFF",
        ["ConfirmNewFloorController.copyTilesCheckbox"] = "toolTipTextLocalizationID=TOOLTIP_COPY_TILES",
        ["ConfirmNewFloorController.copyWallsCheckbox"] = "toolTipTextLocalizationID=TOOLTIP_COPY_WALLS",
        ["BuildingPanelController.buttonFoundations"] = "toolTipTextLocalizationID=TOOLTIP_FOUNDATIONS",
        ["BuildingPanelController.buttonFoundationsCreate"] = "toolTipTextLocalizationID=TOOLTIP_FOUNDATIONS_CREATE",
        ["BuildingPanelController.buttonFoundationsRemoveWalls"] = "toolTipTextLocalizationID=TOOLTIP_FOUNDATIONS_REMOVE_WALLS",
        ["BuildingPanelController.buttonFloorWalls"] = "toolTipTextLocalizationID=TOOLTIP_FLOORS_AND_WALLS",
        ["BuildingPanelController.buttonWalls"] = "toolTipTextLocalizationID=TOOLTIP_WALLS",
        ["BuildingPanelController.buttonWallsBottom"] = "toolTipTextLocalizationID=TOOLTIP_WALLS",
        ["BuildingPanelController.buttonWallsRectangle"] = "toolTipTextLocalizationID=TOOLTIP_WALLS_RECTANGLE",
        ["BuildingPanelController.buttonDeleteWalls"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_WALLS",
        ["BuildingPanelController.buttonDeleteWallsRectangle"] = "toolTipTextLocalizationID=TOOLTIP_DELETE_WALLS_RECTANGLE",
        ["BuildingPanelController.buttonFloors"] = "toolTipTextLocalizationID=TOOLTIP_FLOORS",
        ["BuildingPanelController.buttonPillars"] = "toolTipTextLocalizationID=TOOLTIP_PILLARS",
        ["BuildingPanelController.buttonElevators"] = "toolTipTextLocalizationID=TOOLTIP_ELEVATORS",
        ["BuildingPanelController.buttonAmbulances"] = "toolTipTextLocalizationID=AMBULANCES",
        ["BuildingPanelController.buttonDecals"] = "toolTipTextLocalizationID=TOOLTIP_DECALS",
        ["BuildingPanelController.buttonDoors"] = "toolTipTextLocalizationID=TOOLTIP_DOORS",
        ["BuildingPanelController.buttonObjects"] = "toolTipTextLocalizationID=TOOLTIP_OBJECTS",
        ["BuildingPanelController.buttonPrefabPlace"] = "toolTipTextLocalizationID=TOOLTIP_PREFABS",
        ["BuildingPanelController.buttonPrefabsSavedUser"] = "toolTipTextLocalizationID=TOOLTIP_PREFABS_SAVED_USER",
        ["BuildingPanelController.buttonPrefabsSavedDev"] = "toolTipTextLocalizationID=TOOLTIP_PREFABS_SAVED_DEV",
        ["BuildingPanelController.buttonPrefabCreate"] = "toolTipTextLocalizationID=TOOLTIP_PREFAB_CREATE",
        ["BuildingPanelController.buttonsBulldoze"] = "toolTipTextLocalizationID=TOOLTIP_BULLDOZE",
        ["BuildingPanelController.buttonsBulldozeFoundations"] = "toolTipTextLocalizationID=TOOLTIP_BULLDOZE_FOUNDATIONS",
        ["DepartmentManagementLogisticsHybridController.openHiringPanelButton"] = "toolTipTextLocalizationID=TOOLTIP_HIRE",
        ["DepartmentManagementLogisticsHybridController.techTreeButton"] = "toolTipTextLocalizationID=TOOLTIP_TECH_TREE",
        ["DepartmentManagementLogisticsHybridController.dressCodeButton"] = "toolTipTextLocalizationID=TOOLTIP_DRESS_CODE",
        ["DepartmentManagementLogisticsHybridController.closeDepartmentButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE_DEPARTMENT",
        ["DepartmentManagementLogisticsHybridController.buttonCertainty"] = "toolTipTextLocalizationID=TOOLTIP_DEPARTMENT_CERTAINTY_GAUGE",
        ["DepartmentManagementLogisticsHybridController.buttonTablePatients"] = "toolTipTextLocalizationID=TOOLTIP_TABLE_PATIENTS",
        ["DepartmentManagementLogisticsHybridController.buttonTableStaffClinic"] = "toolTipTextLocalizationID=TOOLTIP_TABLE_STAFF_CLINIC",
        ["DepartmentManagementLogisticsHybridController.buttonTableStaffHospitalization"] = "toolTipTextLocalizationID=TOOLTIP_TABLE_STAFF_HOSPITALIZATION",
        ["DepartmentManagementLogisticsHybridController.buttonTableStaffHospitalizationNight"] = "toolTipTextLocalizationID=TOOLTIP_TABLE_STAFF_HOSPITALIZATION_NIGHT",
        ["DepartmentManagementLogisticsHybridController.buttonPrefabsLeft"] = "toolTipTextLocalizationID=TOOLTIP_PAGE_PREVIOUS",
        ["DepartmentManagementLogisticsHybridController.buttonPrefabsRight"] = "toolTipTextLocalizationID=TOOLTIP_PAGE_NEXT",
        ["DependencyTreePanelController.closeButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["DressCodePanelController.closeButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["DressCodeCategoryPanelController.colorButtons"] = "toolTipTextLocalizationID=TOOLTIP_DRESS_CODE_COLOR",
        ["DepartmentHeadingController.buttonHire"] = "toolTipTextLocalizationID=TOOLTIP_HIRE",
        ["DepartmentHeadingController.buttonBudget"] = "toolTipTextLocalizationID=BUDGET",
        ["HospitalManagementPanelController.closeButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["HospitalManagementPanelController.tabButtonDepartments"] = "toolTipTextLocalizationID=DEPARTMENTS",
        ["HospitalManagementPanelController.tabButtonInsurance"] = "toolTipTextLocalizationID=INSURANCE",
        ["HospitalManagementPanelController.tabButtonStatistics"] = "toolTipTextLocalizationID=STATISTICS",
        ["HospitalManagementPanelController.tabButtonBudget"] = "toolTipTextLocalizationID=BUDGET",
        ["HospitalManagementPanelController.tabButtonAmbulances"] = "toolTipTextLocalizationID=AMBULANCES",
        ["HospitalManagementPanelController.nameHospitalButton"] = "toolTipTextLocalizationID=TOOLTIP_RENAME_HOSPITAL",
        ["HospitalManagementDepartmentInfoController.icon"] = "toolTipTextLocalizationID=TOOLTIP_DEPARTMENT_OPEN_OVERVIEW",
        ["HospitalManagementDepartmentInfoController.deleteButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE_DEPARTMENT",
        ["HospitalManagementNewDepartmentController.icon"] = "toolTipTextLocalizationID=TOOLTIP_OPEN_DEPARTMENT",
        ["HospitalManagementNewDepartmentController.buttonAdd"] = "toolTipTextLocalizationID=TOOLTIP_OPEN_DEPARTMENT",
        ["HospitalManagementInsuranceCompanyController.icon"] = "toolTipTextLocalizationID=INSURANCE",
        ["HospitalManagementInsuranceCompanyController.iconTrauma"] = "toolTipTextLocalizationID=TOOLTIP_INSURANCE_TRAUMA",
        ["HospitalManagementInsuranceCompanyController.iconDiseases"] = "toolTipTextLocalizationID=TOOLTIP_INSURANCE_DISEASES",
        ["HospitalManagementInsuranceCompanyController.buttonAddRemove"] = "toolTipTextLocalizationID=TOOLTIP_INSURANCE_SIGN",
        ["HospitalManagementBudgetController.buttonIncreaseLoan"] = "toolTipTextLocalizationID=TOOLTIP_LOAN_INCREASE",
        ["HospitalManagementBudgetController.buttonDecreaseLoan"] = "toolTipTextLocalizationID=TOOLTIP_LOAN_DECREASE",
        ["HospitalManagementAmbulanceController.buttonAddRemove"] = "toolTipTextLocalizationID=TOOLTIP_AMBULANCE_ADD_REMOVE",
        ["CharacterPanelController.buttonClose"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["CharacterPanelController.buttonDismiss"] = "toolTipTextLocalizationID=TOOLTIP_DISMISS",
        ["CharacterPanelController.buttonAssignWorkspace"] = "toolTipTextLocalizationID=TOOLTIP_ASSIGN_WORKSPACE",
        ["CharacterPanelController.buttonSwtichShift"] = "toolTipTextLocalizationID=TOOLTIP_SWITCH_SHIFT",
        ["CharacterPanelController.buttonFollow"] = "toolTipTextLocalizationID=TOOLTIP_CENTER_CHARACTER",
        ["CharacterPanelController.buttonOpenPatientsTable"] = "toolTipTextLocalizationID=TOOLTIP_TABLE_PATIENTS",
        ["CharacterPanelController.buttonSelectDepartmentSmall"] = "toolTipTextLocalizationID=TOOLTIP_SELECT_DEPARTMENT",
        ["CharacterPanelController.nameCharacterButton"] = "toolTipTextLocalizationID=TOOLTIP_RENAME",
        ["PersonalInfoPanelController.buttonFavoritePatient"] = "toolTipTextLocalizationID=TOOLTIP_BOOKMARK",
        ["PersonalInfoPanelController.iconFavoritePatient"] = "toolTipTextLocalizationID=TOOLTIP_BOOKMARK",
        ["PersonalInfoPanelController.buttonFavoriteEmployee"] = "toolTipTextLocalizationID=TOOLTIP_BOOKMARK",
        ["PersonalInfoPanelController.iconFavoriteEmployee"] = "toolTipTextLocalizationID=TOOLTIP_BOOKMARK",
        ["CharacterPanelPatientPanelController.diagnosesListButton"] = "toolTipTextLocalizationID=TOOLTIP_DIAGNOSES_LIST",
        ["CharacterPanelPatientPanelController.symptomsListButton"] = "toolTipTextLocalizationID=TOOLTIP_SYMPTOMS_LIST",
        ["CharacterPanelPatientPanelController.buttonAssignToDepartmentSmall"] = "toolTipTextLocalizationID=TOOLTIP_SELECT_DEPARTMENT",
        ["CharacterPanelPatientPanelController.buttonOpenBookmarkedPatientsTable"] = "toolTipTextLocalizationID=TOOLTIP_PATIENTS_BOOKMARKED",
        ["DepartmentPanelController.closeButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["DepartmentPanelController.nameDepartmentButton"] = "toolTipTextLocalizationID=TOOLTIP_RENAME",
        ["DepartmentPanelController.closeDepartmentButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE_DEPARTMENT",
        ["DiagnosisPanelController.buttonGoToDoctor"] = "toolTipTextLocalizationID=TOOLTIP_CENTER_CHARACTER",
        ["PatientsTable.Heading/ClosePanelButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["PatientsTable.buttonHospitalized"] = "toolTipTextLocalizationID=TOOLTIP_PATIENTS_HOSPITALIZED",
        ["PatientsTable.buttonClinicPatients"] = "toolTipTextLocalizationID=TOOLTIP_PATIENTS_CLINIC",
        ["PatientsTable.buttonBookedMarked"] = "toolTipTextLocalizationID=TOOLTIP_PATIENTS_BOOKMARKED",
        ["PatientsTable.buttonUntreated"] = "toolTipTextLocalizationID=TOOLTIP_PATIENTS_UNTREATED",
        ["PatientsTable.buttonAll"] = "toolTipTextLocalizationID=TOOLTIP_PATIENTS_ALL",
        ["EmployeesTable.Heading/ClosePanelButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["DepartmentTable.Heading/ClosePanelButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["DiagnosesTable.Heading/ClosePanelButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["SymptomsTable.Heading/ClosePanelButton"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["DraggablePanelController.buttonPin"] = "toolTipTextLocalizationID=TOOLTIP_PIN",
        ["HiringPanelController.buttonDoctors"] = "toolTipTextLocalizationID=DOCTORS",
        ["HiringPanelController.buttonNurses"] = "toolTipTextLocalizationID=NURSES",
        ["HiringPanelController.buttonLabSpecialists"] = "toolTipTextLocalizationID=LAB_TECHNOLOGISTS",
        ["HiringPanelController.buttonJanitors"] = "toolTipTextLocalizationID=JANITORS",
        ["HiringPanelController.buttonDayShift"] = "toolTipTextLocalizationID=TOOLTIP_SHIFT_DAY",
        ["HiringPanelController.buttonNightShift"] = "toolTipTextLocalizationID=TOOLTIP_SHIFT_NIGHT",
        ["HiringPanelController.buttonClose"] = "toolTipTextLocalizationID=TOOLTIP_CLOSE",
        ["HiringPanelController.buttonReroll"] = "toolTipTextLocalizationID=TOOLTIP_HIRING_REROLL",
        ["HiringPanelController.buttonUncoverPerks"] = "toolTipTextLocalizationID=TOOLTIP_HIRING_UNCOVER_PERKS",
        ["HospitalManagementStatisticsController.PatientGraphTreated"] = "showOnlyTreated=true",
        ["DressCodePanelController.DoctorsClinic"] = "dressCodeCategory=DRESS_CODE_DOCTORS_CLINIC",
        ["DressCodePanelController.DoctorsOnCall"] = "dressCodeCategory=DRESS_CODE_DOCTORS_ON_CALL",
        ["DressCodePanelController.Surgery"] = "dressCodeCategory=DRESS_CODE_SURGERY",
        ["DressCodePanelController.Nurses"] = "dressCodeCategory=DRESS_CODE_NURSES",
        ["DressCodePanelController.Technologists"] = "dressCodeCategory=DRESS_CODE_TECHNOLOGISTS",
        ["DressCodePanelController.Janitors"] = "dressCodeCategory=DRESS_CODE_JANITORS",
        ["CharacterPanelSkillPanelController.qualificationsSegmentStatic"] = "segmentItemType=SKILL",
        ["CharacterPanelSkillPanelController.specializationsSegmentStatic"] = "segmentItemType=SKILL",
        ["CharacterPanelSkillPanelController.selectSecondSpecializationPanel"] = "specializationLevel=DOCTOR_SECOND",
        ["CharacterPanelPatientsPanelController.allPatientsSegmentStatic"] = "segmentItemType=AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT",
        ["DepartmentPatientPanelController.mostCriticalPatientSegmentObjectStatic"] = "segmentItemType=PORTRAIT_PATIENT",
        ["DepartmentPatientPanelController.mostAngryPatientSegmentObjectStatic"] = "segmentItemType=PORTRAIT_PATIENT",
        ["DepartmentPatientPanelController.mostHappyPatientSegmentObjectStatic"] = "segmentItemType=PORTRAIT_PATIENT",
        ["DiagnosisPanelController.doctorSegmentStatic"] = "segmentItemType=PORTRAIT_DOCTOR",
        ["DiagnosisPanelController.possibleDiagnosesSegmentStatic"] = "segmentItemType=AUTOMATICALLY_RESIZED_PERCENTAGE",
    };

    // The editor's rectangles of the panels the map's input test looks at (MapEditorUIController.m_panelsBlockingInput) and of
    // the layer that holds the draggable ones: anchor min, anchor max, pivot, size and anchored position, on a 1920 x 1080
    // screen. They keep to the screen's edges, so the map between them takes the mouse: the bar at the bottom (104 high, as the
    // draggable panels' limit has it), the log at the bottom right and the logistics panel at the top right (each growing
    // from its corner as the code sizes it), the building tools along the top, the character, department and hiring panels
    // on the left and the tables at the top; the hospital management window is in the middle while it is open.
    static readonly Dictionary<string, string> s_rects = new Dictionary<string, string>
    {
        ["GameUI"] = "0,0 1,1 0.5,0.5 0,0 0,0",
        ["MainPanel"] = "0.5,0 0.5,0 0.5,0 880,104 0,0",
        ["GameModePanel"] = "0,1 0,1 0,1 360,104 0,0",
        ["NotificationPanel"] = "1,0 1,0 1,0 288,71 0,0",
        ["BuildingPanel"] = "0.5,1 0.5,1 0.5,1 1100,150 0,0",
        ["LogisticsPanel"] = "1,1 1,1 1,1 241,610 0,0",
        ["CharacterPanel"] = "0,1 0,1 0.5,1 400,830 200,-110",
        ["DepartmentPanel"] = "0,1 0,1 0.5,1 400,700 200,-110",
        ["HiringPanel"] = "0,1 0,1 0.5,1 560,620 280,-110",
        ["HospitalManagementPanel"] = "0.5,0.5 0.5,0.5 0.5,0.5 1200,720 0,0",
        ["PatientsTable"] = "0.5,1 0.5,1 0.5,1 1080,400 0,-110",
        ["EmployeesTable"] = "0.5,1 0.5,1 0.5,1 740,400 0,-110",
    };

    /// <summary>
    /// Maps each scene key to its object, and exists only while BuildMainScene runs. Build, Child,
    /// BuildPartsPerInstance and the rect loop all look objects up here, and the first mention of a
    /// key creates its entry. For example, CameraController's characterPanel=CharacterPanel runs
    /// while MapEditor is built. It makes CharacterPanel there as an empty child. The GameUI build
    /// later moves it and gives it its controllers.
    /// </summary>
    static Dictionary<string, GameObject> s_shared;
    /// <summary>
    /// Component types by simple name. Add fills this once on first use, and it is kept for every
    /// later build, including the animation test scene's resources. When two types share a name,
    /// the one enumerated later replaces the earlier one.
    /// </summary>
    static Dictionary<string, Type> s_types;

    static void BuildMainScene()
    {
        // Must exist before the first Build below. The MapEditor components' specs already
        // register shared objects, such as CharacterPanel from CameraController.
        s_shared = new Dictionary<string, GameObject>();
        // Returns at once if the materials are already registered, so building this scene after
        // the animation test scene adds nothing twice.
        RegisterResources();
        // Camera.main finds the camera by this tag. Unlike the animation test scene's camera, this
        // one gets no CameraController, which goes on MapEditor instead.
        Object("Main Camera", null, typeof(Camera)).tag = "MainCamera";
        // MapEditor carries the map, time and camera controllers. GameTimeController's spec makes
        // an Overlay child here. CameraController's characterPanel=CharacterPanel makes
        // CharacterPanel here as an empty, bare placeholder, which the GameUI build later moves
        // and defines.
        Build(Object("MapEditor"), null, "+MapEditorController +GameTimeController +CameraController");
        // Registered by hand before any spec. overlayCanvas=Canvas and canvases=Canvas only refer
        // to it, and a key not yet in s_shared would instead be made as a new empty child of
        // whatever object referred to it.
        GameObject canvas = s_shared["Canvas"] = Object("Canvas", null, typeof(RectTransform), typeof(Canvas));
        // TimePanel comes first because MainPanelController places its time buttons @TimePanel.
        // Several keys are first named inside these controllers' specs and only defined by their
        // own entry here. For example, GameModePanelController's canvasDraggablePanels makes
        // GameUI under GameModePanel, and panelBuilding makes BuildingPanel there. The later
        // BuildingPanel=... entry and the final GameUI=GameUI- entry then move them under Canvas,
        // and the - flag leaves GameUI inactive.
        Build(canvas, null, "TimePanel=TimePanel MainPanel=MainPanel:MainPanelController GameModePanel=GameModePanel:GameModePanelController " +
            "NotificationPanel=NotificationPanel:NotificationPanelController " +
            "TutorialButton=TutorialButton:IconButtonController DepartmentSelectionPanel=DepartmentSelectionPanel:SelectDepartmentIconPanelController " +
            "BuildingPanel=BuildingPanel:BuildingPanelController LogisticsPanel=LogisticsPanel:DepartmentManagementLogisticsHybridController GameUI=GameUI-");
        // The panels inside GameUI. Most were named earlier by another spec as empty placeholders:
        // CharacterPanel by CameraController, and HospitalManagementPanel and both tables by
        // MainPanelController. Because each entry here gives components, it moves the panel under
        // GameUI and runs its controllers' specs there. HiringPanel and DepartmentTable end
        // inactive through their - flag.
        Build(s_shared["GameUI"], null, "SchedulePanel=SchedulePanel:SchedulePanelController CharacterPanel=CharacterPanel:DraggablePanelController+CharacterPanelController " +
            "DepartmentPanel=DepartmentPanel:DraggablePanelController+DepartmentPanelController HiringPanel=HiringPanel-:HiringPanelController " +
            "HospitalManagementPanel=HospitalManagementPanel:HospitalManagementPanelController+HideOnAwakeController " +
            "PatientsTable=PatientsTable:DraggablePanelController+PatientsTable EmployeesTable=EmployeesTable:DraggablePanelController+EmployeesTable " +
            "DepartmentTable=DepartmentTable-:DepartmentTable");
        // Added after both panel builds so that the @BuildingPanel, @LogisticsPanel and @MainPanel
        // parents exist. It also ensures panelsBlockingInput resolves to the eleven defined panels
        // rather than to new empty ones. DebugTools and Bookmarks are named entries with no owner:
        // they become child objects of the canvas holding those controllers, and no field takes
        // them.
        Build(canvas, null, "+MapEditorUIController +InGameMenuController +TutorialController +TooltipManager +PortraitManager +UISettings +UIManager " +
            "+LogisticsUIController DebugTools:DebugControllerEngine Bookmarks:BookmarkedCharacterPanelController");
        // Runs after every spec because it reads fields the specs set: the tech tree panel, the
        // statistics tab, the building panel's button groups and several prefabs.
        BuildPartsPerInstance();
        // Every key in s_rects must be in s_shared by now, and each object has a RectTransform
        // because Build and Object(..., typeof(RectTransform)) make all UI objects with one.
        foreach (var (key, rect) in s_rects)
        {
            // Each space-separated "x,y" pair becomes one Vector2, so v holds five vectors. For
            // CharacterPanel these are anchors (0,1), pivot (0.5,1), size 400 x 830 and position
            // (200,-110). Its left edge is then at 200 - 0.5 * 400 = 0, and its top sits 110 below
            // the screen's top, just under the 104-high game mode panel.
            Vector2[] v = rect.Split(' ').Select(xy => new Vector2(float.Parse(xy.Split(',')[0]), float.Parse(xy.Split(',')[1]))).ToArray();
            var transform = (RectTransform)s_shared[key].transform;
            (transform.anchorMin, transform.anchorMax, transform.pivot, transform.sizeDelta, transform.anchoredPosition) = (v[0], v[1], v[2], v[3], v[4]);
        }
        // The new map dialog's size choices, up to the 96 x 96 tiles a floor holds.
        foreach (Dropdown size in canvas.GetComponent<InGameMenuController>().m_prefabNewMapPanel.GetComponentsInChildren<Dropdown>(true))
        {
            // Passing true to GetComponentsInChildren includes inactive objects. Both the width
            // and height dropdowns get the same four choices, replacing whatever options list they
            // had.
            size.options = new[] { "32", "48", "64", "96" }.Select(s => new Dropdown.OptionData(s)).ToList();
        }
        // From here every scene-key lookup fails until the next BuildMainScene makes a new
        // dictionary, so no key carries objects from one build into another. RegisterResources
        // still works with it null, because its specs name no keys.
        s_shared = null;
    }

    // The room types and departments of the shipped data, as the editor lists them in the tech tree and the building panel.
    static readonly string[] s_roomTypes = { "ROOM_TYPE_RECEPTION", "ROOM_TYPE_WAITING", "ROOM_TYPE_DOCTORS_OFFICE", "ROOM_TYPE_WC",
        "ROOM_TYPE_CLEANING_CLOSET", "ROOM_TYPE_COMMON_ROOM", "ROOM_TYPE_NURSES_STATION", "ROOM_TYPE_ON_CALL_ROOM", "ROOM_TYPE_STAT_LAB",
        "ROOM_TYPE_ER_OBSERVATION_ROOM", "ROOM_TYPE_INPATIENT_WARD", "ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD", "ROOM_TYPE_INTENSIVE_CARE_UNIT",
        "ROOM_TYPE_TRAUMA_CENTER", "ROOM_TYPE_GENERAL_SURGERY_OFFICE" };
    /// <summary>
    /// Each id gets a DepartmentSwitcher in the building panel's prefab group, named after the id
    /// and given it as m_departmentID.
    /// </summary>
    static readonly string[] s_departments = { "DPT_EMERGENCY", "DPT_GENERAL_SURGERY_DEPARTMENT", "DPT_INTERNAL_MEDICINE_DEPARTMENT",
        "DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY", "DPT_ICU", "DPT_RADIOLOGY" };

    // The parts whose editor-set values the specs above can't give: the tech tree's rooms and the building panel's department
    // switchers (one per id of a list), the statistics tab's profit axis (the one of its two profit graphs with the min and
    // max texts), the building panel's first object filter and prefab tabs (whose backgrounds are their group's), and the
    // words and tooltips of the buttons made as parts of a prefab or with no owner (the code words only the save and load dialogs' buttons).
    static void BuildPartsPerInstance()
    {
        // The hidden tech tree object that DepartmentManagementLogisticsHybridController's
        // techTreePanel- entry made under LogisticsPanel. The room items are placed under it.
        GameObject techTree = s_shared["LogisticsPanel"].GetComponent<DepartmentManagementLogisticsHybridController>().m_techTreePanel;
        // One item per room id, fifteen in all, in the array's order, which is the order they are
        // built under the tech tree.
        foreach (string room in s_roomTypes)
        {
            // Part names the item after the room id, for example ROOM_TYPE_RECEPTION.
            // RoomItemController's own spec gives it Icon and Text children with an IconController
            // and a Text, so only the id is set here.
            Part<RoomItemController>(techTree, room + ":RoomItemController").m_roomDatabaseID = room;
        }
        // The statistics tab's object, set by HospitalManagementPanelController's tabStatistics
        // entry. Its HospitalManagementStatisticsController spec already made a /ProfitGraph child
        // without min and max texts.
        GameObject statistics = s_shared["HospitalManagementPanel"].GetComponent<HospitalManagementPanelController>().m_tabStatistics;
        // A second profit graph beside /ProfitGraph: a ProfitGraphAxis child with a UILineRenderer
        // and a ProfitGraphController. That class has no spec, so nothing is built for it yet.
        ProfitGraphController axis = Part<ProfitGraphController>(statistics, "ProfitGraphAxis:UILineRenderer+ProfitGraphController");
        // Only this graph of the two gets m_drawAxis set here; the /ProfitGraph one keeps what its
        // class gives it.
        axis.m_drawAxis = true;
        // With the graph as owner, textMax and textMin become children TextMax and TextMin with a
        // Text each. They are stored in its m_textMax and m_textMin fields, or in fields with
        // those plain names.
        Build(axis.gameObject, axis, "textMax:Text textMin:Text");
        // BuildingPanelController's spec made m_panelObjectFilters and m_panelPrefabs, each with a
        // ButtonGroupPanelController whose own spec gave it four background objects.
        var building = s_shared["BuildingPanel"].GetComponent<BuildingPanelController>();
        // One filter tab per group. The object filter group gets the equipment filter, the prefab
        // group gets the prefab room filter, and each gets its matching tooltip id.
        foreach (var (panel, type, filter, tooltip) in new[] { (building.m_panelObjectFilters, BuildingModeItemType.OBJECT, "ui_equipment", "TOOLTIP_FILTER_EQUIPMENT"),
            (building.m_panelPrefabs, BuildingModeItemType.PREFAB, "ui_prefab_rooms", "TOOLTIP_FILTER_PREFAB_ROOMS") })
        {
            // FilterButtonController's spec (+IconButtonController) puts an IconButtonController,
            // and through that an Image and a Button, on the same FilterButton object. The tooltip
            // line below depends on this.
            FilterButtonController tab = Part<FilterButtonController>(panel, "FilterButton:FilterButtonController");
            // The item type and filter string this tab selects by come straight from the tuple.
            tab.m_filterType = type;
            tab.m_filter = filter;
            // Set by hand because Part builds with no owner, so no FilterButton entry in s_values
            // could reach this button.
            tab.GetComponent<IconButtonController>().m_toolTipTextLocalizationID = tooltip;
            // Element 0 of the group's buttonBackgrounds*4 array, the object ButtonBackgrounds0.
            // The group's spec built that array when the group was made, so it holds four objects
            // here.
            tab.m_background = panel.GetComponent<ButtonGroupPanelController>().m_buttonBackgrounds[0];
        }
        // Six switchers, built after the prefab tab above, so they come after it among the prefab
        // group's children.
        foreach (string department in s_departments)
        {
            // Each object is named after its department id. DepartmentSwitcher's spec (+Button)
            // gives it a Button.
            Part<DepartmentSwitcher>(building.m_panelPrefabs, department + ":DepartmentSwitcher").m_departmentID = department;
        }
        // The new map dialog is the prefab from InGameMenuController's prefabNewMapPanel entry.
        // Its buttons were made by | parts, which Child builds without any s_values lookup, so
        // their text ids are set here.
        Transform newMap = s_shared["Canvas"].GetComponent<InGameMenuController>().m_prefabNewMapPanel.transform;
        // Find looks only at direct children; ButtonOk and ButtonCancel were made directly under
        // the dialog and given a LocalizedTextController.
        newMap.Find("ButtonOk").GetComponent<LocalizedTextController>().m_textLocalizationID = "MENU_NEW_MAP";
        newMap.Find("ButtonCancel").GetComponent<LocalizedTextController>().m_textLocalizationID = "CANCEL";
        // TutorialButton got its IconButtonController from an owner-less canvas entry, and
        // GameModePanelController only refers to it, so no Owner.field value reached it.
        s_shared["TutorialButton"].GetComponent<IconButtonController>().m_toolTipTextLocalizationID = "TOOLTIP_TUTORIAL";
        // The notification message prefab and the character panel's tab button prefab each have a
        // CloseButton child made by a |CloseButton:IconButtonController part.
        foreach (GameObject prefab in new[] { s_shared["NotificationPanel"].GetComponent<NotificationPanelController>().m_prefabNotificationPanel,
            s_shared["CharacterPanel"].GetComponent<CharacterPanelController>().m_prefabTabButton })
        {
            // Like every | part, the close button took no values when built, so both prefabs share
            // the TOOLTIP_CLOSE id set here.
            prefab.transform.Find("CloseButton").GetComponent<IconButtonController>().m_toolTipTextLocalizationID = "TOOLTIP_CLOSE";
        }
    }

    /// <summary>
    /// Builds one entry under host with no owner and returns its first object's T. The entry must
    /// be a named one, because +, / and *: entries add nothing to the returned list. The object
    /// must also end up with a T, or GetComponent gives null.
    /// </summary>
    static T Part<T>(GameObject host, string entry) where T : Component => Build(host, null, entry)[0].GetComponent<T>();

    // Builds the entries of a spec under host; with an owner, each entry's objects go into the owner's field of that name.
    // A shared object is made empty where first named; an entry that gives it components, children or a flag defines it there.
    static List<GameObject> Build(GameObject host, Component owner, string spec)
    {
        // Collects every object the named entries make or refer to, in spec order.
        // RegisterResources and Part take its first element.
        var made = new List<GameObject>();
        // Splitting drops empty pieces, so doubled spaces where the spec strings are joined add no
        // entries.
        foreach (string entry in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // +Type adds a component to host itself. Add then runs that component's own spec, so
            // specs nest through components: CharacterPanelController's
            // +PersonalInfoPanelController builds the personal info fields on the same object.
            if (entry[0] == '+')
            {
                Add(host, entry.Substring(1));
                continue;
            }
            // /path makes, or reuses, a named child of host with the given components, without
            // storing it in any field.
            if (entry[0] == '/')
            {
                GameObject child = Child(host, entry.Substring(1));
                // The key is Owner plus the path, without the slash or the components. For
                // example, PatientsTable's /Heading/ClosePanelButton:IconButtonController reads
                // PatientsTable.Heading/ClosePanelButton. Without an owner, no values apply.
                if (owner != null && s_values.TryGetValue(owner.GetType().Name + "." + Regex.Match(entry, @"^/([\w/]+)").Groups[1].Value, out string childValues))
                {
                    // Child has already added the components, so the values land on them.
                    // Components without the m_ field, such as the RectTransform, are skipped
                    // inside SetValues.
                    SetValues(childValues, child.GetComponents<Component>());
                }
                continue;
            }
            // *:Comps fills every public GameObject field of the owner that is still null at this
            // point. It needs an owner, and it must come last in its spec so that the named fields
            // are already set and skipped.
            if (entry.StartsWith("*:"))
            {
                // Only fields of type GameObject qualify; component, array and list fields are
                // left alone. Add leaves GameObject fields null rather than giving them defaults,
                // which is what lets this check find them.
                foreach (FieldInfo field in owner.GetType().GetFields().Where(f => f.FieldType == typeof(GameObject) && f.GetValue(owner) == null))
                {
                    // The object's name comes from the field name minus its first two characters,
                    // the m_, plus the rest of the entry. In TutorialController that rest is
                    // :Image, so each such field gets a child with an Image, and Set stores it.
                    Set(owner, field, Build(host, null, field.Name.Substring(2) + entry.Substring(1)));
                }
                continue;
            }
            // Parts after the first | become children of each object. For example,
            // tileButtonPrefab!:Image+Button|Icon:Image+IconController|Background:Image|Text:Text
            // makes three children, each with its own components.
            string[] parts = entry.Split('|');
            // Groups in fixed order name*N=Keys!@Parent:Comps: 1 the name, 2 the count, 3
            // comma-separated keys, 4 the ! or - flag, 5 the @ parent key, 6 +-joined components.
            // For example, prestigeNameGauge*5:PrestigeNameGaugeController gives name
            // prestigeNameGauge, count 5 and one component.
            Match m = Regex.Match(parts[0], @"^(\w+)(?:\*(\d+))?(?:=([\w,]+))?([!-]?)(?:@(\w+))?(?::([\w+]+))?$");
            string name = m.Groups[1].Value, flag = m.Groups[4].Value;
            // @Key places objects under a shared object, and that key must already be registered.
            // Otherwise they go under host, which is null for RegisterResources, and so become
            // root objects.
            GameObject parent = m.Groups[5].Success ? s_shared[m.Groups[5].Value] : host;
            // Gathers this entry's objects across keys and counts. The field receives them in this
            // order.
            var objects = new List<GameObject>();
            // With keys there is one pass per key; without keys there is a single pass with a null
            // key. panelsBlockingInput's eleven keys give eleven objects.
            foreach (string key in m.Groups[3].Success ? m.Groups[3].Value.Split(',') : new string[] { null })
            {
                // *N repeats each pass N times, so buttonsBulldoze*2 yields two objects. Without a
                // count there is one.
                for (int i = 0; i < (m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1); i++)
                {
                    GameObject go = null;
                    // fresh means the object must be made now, and a keyed object already in
                    // s_shared is reused instead. The || stops before s_shared for unkeyed
                    // entries, so those never touch the dictionary. This is what lets the prefab
                    // specs run while it is null.
                    bool fresh = key == null || !s_shared.TryGetValue(key, out go);
                    if (fresh)
                    {
                        // The name is the key, or else the entry name with its first letter
                        // capitalized, plus the index for counted entries. buttonBackgrounds*4
                        // gives ButtonBackgrounds0 to ButtonBackgrounds3, and text gives Text.
                        go = Object(key ?? char.ToUpper(name[0]) + name.Substring(1) + (m.Groups[2].Success ? i.ToString() : ""), parent, typeof(RectTransform));
                        if (key != null)
                        {
                            // Registered at once, so later entries in the same spec can refer to
                            // it or place objects @ it.
                            s_shared[key] = go;
                        }
                    }
                    else if (m.Groups[6].Success || parts.Length > 1 || flag != "")
                    {
                        // A reused key that this entry gives components, children or a flag is its
                        // defining mention. The object moves under this entry's parent, keeping
                        // its local layout, and goes through the steps below as a fresh one would.
                        // A bare mention such as mainPanel=MainPanel only refers to it.
                        go.transform.SetParent(parent.transform, false);
                    }
                    else
                    {
                        // A plain reference gets no components, children, values or active state
                        // here; it only joins the field's objects.
                        objects.Add(go);
                        continue;
                    }
                    // Add skips any type the object already has. A defining mention may therefore
                    // name a component an earlier mention added without getting it twice.
                    foreach (string comp in m.Groups[6].Success ? m.Groups[6].Value.Split('+') : new string[0])
                    {
                        Add(go, comp);
                    }
                    // Children are made for each object, so every copy of a counted entry gets its
                    // own set.
                    foreach (string child in parts.Skip(1))
                    {
                        Child(go, child);
                    }
                    // Values keyed Owner.name go on every component of the object that has the
                    // field. For example, MainPanelController.buttonTime0x sets its tooltip id.
                    // All copies of a counted entry take the same values, as colorButtons*4 does.
                    // They come after Add, so they override the class-wide values.
                    if (owner != null && s_values.TryGetValue(owner.GetType().Name + "." + name, out string values))
                    {
                        SetValues(values, go.GetComponents<Component>());
                    }
                    // ! makes a prefab. It keeps the components, children and values given above,
                    // and its fields still hold it.
                    if (flag == "!")
                    {
                        // Detached to the root, keeping its local layout, before Engine.MakePrefab
                        // is given it. As a result it is no longer a child of the panel that named
                        // it.
                        go.transform.SetParent(null, false);
                        Engine.MakePrefab(go);
                    }
                    // Only the - flag leaves the object inactive; every fresh, defined or prefab
                    // object reaching here is set active.
                    go.SetActive(flag != "-");
                    objects.Add(go);
                }
            }
            // Named entries add their objects to the list the caller receives, whether or not an
            // owner stores them.
            made.AddRange(objects);
            if (owner != null)
            {
                // The objects go into field m_name, or into name when there is no m_ field, and
                // one of the two must exist. Set turns the object list into the field's shape.
                Set(owner, owner.GetType().GetField("m_" + name) ?? owner.GetType().GetField(name), objects);
                // A static segment's heading text, named as the code names the segments it makes: SEGMENT_HEADING_ and the field's words.
                foreach (SegmentController segment in objects.Select(go => go.GetComponent<SegmentController>()).Where(c => c != null && c.m_locTextDatabaseID == ""))
                {
                    // Only segments whose heading id is still the empty default Add gave them get
                    // one. The name loses Segment, Static, Object and Panel, gets an underscore at
                    // each lower-to-upper change, and is upper-cased.
                    // mostCriticalPatientSegmentObjectStatic gives
                    // SEGMENT_HEADING_MOST_CRITICAL_PATIENT, and symptomsPanel gives
                    // SEGMENT_HEADING_SYMPTOMS.
                    segment.m_locTextDatabaseID = "SEGMENT_HEADING_" + Regex.Replace(Regex.Replace(name, "Segment|Static|Object|Panel", ""), "(?<=[a-z])(?=[A-Z])", "_").ToUpper();
                }
            }
        }
        // Holds the objects of named entries only, across all keys and counts, in spec order.
        return made;
    }

    // A child at a path such as "HeadingPanel/Text=Key:Text", made where missing.
    static GameObject Child(GameObject go, string spec)
    {
        // Groups: the /-separated path, an optional =Key that registers the path's last object,
        // and optional +-joined components. Unlike Build's entries, a child has no count, flag, @
        // parent or values.
        Match m = Regex.Match(spec, @"^([\w/]+)(?:=(\w+))?(?::([\w+]+))?$");
        // Each step reuses a direct child of that name or makes one. A later part can therefore
        // extend a path an earlier part made: NameLimitedTextField/Text:Text finds the
        // NameLimitedTextField made just before and adds Text beneath it.
        foreach (string name in m.Groups[1].Value.Split('/'))
        {
            Transform child = go.transform.Find(name);
            // New steps get a RectTransform like every other UI object, so intermediate path
            // objects such as HeadingPanel exist even when only their child has components.
            go = child != null ? child.gameObject : Object(name, go, typeof(RectTransform));
        }
        if (m.Groups[2].Success)
        {
            // Lets other specs refer to the child. For example, the save dialog's
            // LimitedTextField=FileName is later taken by FileList's inputFileName=FileName, and
            // that works because the Files/List:FileList part runs after it. An existing entry
            // under that key is overwritten.
            s_shared[m.Groups[2].Value] = go;
        }
        // Components go on the last object of the path only. Each one's own spec and class-wide
        // values run inside Add.
        foreach (string comp in m.Groups[3].Success ? m.Groups[3].Value.Split('+') : new string[0])
        {
            Add(go, comp);
        }
        return go;
    }

    /// <summary>
    /// Stores the built objects in an owner field of one of three shapes: array, generic list or
    /// single value. Each object is stored either as itself or as its component of the element
    /// type, and GetComponent gives null where the object lacks that component.
    /// </summary>
    static void Set(Component owner, FieldInfo field, List<GameObject> objects)
    {
        Type type = field.FieldType;
        // The element type is the array's element type, the first generic type argument, or the
        // field type itself.
        Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
        // A GameObject (or object) element takes the object itself; any other element takes the
        // object's component of that type.
        Func<GameObject, object> value = go => element.IsAssignableFrom(typeof(GameObject)) ? go : (object)go.GetComponent(element);
        if (type.IsArray)
        {
            // Sized to the object count, so prestigeNameGauge*5 gives an array of five
            // PrestigeNameGaugeController.
            Array array = Array.CreateInstance(element, objects.Count);
            for (int i = 0; i < objects.Count; i++)
            {
                array.SetValue(value(objects[i]), i);
            }
            field.SetValue(owner, array);
        }
        else if (type.IsGenericType)
        {
            // A new list of the field's own type, replacing the empty one Add put there. The field
            // type must implement IList for the cast; panelsBlockingInput gets its eleven panels
            // this way.
            var list = (IList)Activator.CreateInstance(type);
            objects.ForEach(go => list.Add(value(go)));
            field.SetValue(owner, list);
        }
        else
        {
            // A single-valued field takes the first object only. Any further objects from several
            // keys or a count are still returned by Build but not stored here.
            field.SetValue(owner, value(objects[0]));
        }
    }

    // Adds a component (once), gives its public lists and strings the editor's empty defaults, then builds its fields.
    static Component Add(GameObject go, string typeName)
    {
        // Built once, on first use, and never refreshed, so types must come from these two
        // assemblies.
        if (s_types == null)
        {
            s_types = new Dictionary<string, Type>();
            // Takes every Component type from the assembly defining GameObject and from the one
            // defining MapEditorController, keyed by simple name.
            foreach (Type t in typeof(GameObject).Assembly.GetTypes().Concat(typeof(MapEditorController).Assembly.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t)))
            {
                s_types[t.Name] = t;
            }
        }
        // Every component name a spec uses must be in this table, or the lookup throws.
        Type type = s_types[typeName];
        // An object keeps one component per type. For example, in Icon:Image+IconController,
        // IconController's +Image finds the Image added just before it.
        Component component = go.GetComponent(type);
        if (component != null)
        {
            // A component that is already there is returned without new defaults, values or spec,
            // so each spec runs at most once per object and type.
            return component;
        }
        // Everything below runs only for a newly added component.
        component = go.AddComponent(type);
        // An input field's text component is its child Text, as in the editor's input field.
        if (component is Text shown && go.name == "Text" && go.transform.parent != null && go.transform.parent.GetComponent<InputField>() is InputField input)
        {
            // The InputField must already be on the parent. In EditTextPanelController,
            // +InputField comes first, and the text entry's object is named Text, so its Text is
            // bound.
            input.textComponent = shown;
        }
        // Public, writable fields that are still null and whose type the serializer keeps get
        // empty values. GameObject and component fields are not strings, arrays or lists, so they
        // stay null for the spec to fill, which the *: entry relies on.
        foreach (FieldInfo field in type.GetFields().Where(f => !f.IsInitOnly && f.GetValue(component) == null && Serialized(f.FieldType)))
        {
            if (field.FieldType == typeof(string))
            {
                field.SetValue(component, "");
            }
            else if (field.FieldType.IsArray)
            {
                // A zero-length array of the element type, for example an empty GameObject[] for
                // buttonBackgrounds until Set replaces it.
                field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
            }
            else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Only List<T> fields are given a new empty list; other generic types stay null.
                field.SetValue(component, Activator.CreateInstance(field.FieldType));
            }
        }
        // Class-wide values, such as staticSegmentSpan=3 on every SegmentController and
        // UILevel=DEBUG, come after the defaults and before the spec. An Owner.field value set
        // later by Build can still override them.
        if (s_values.TryGetValue(typeName, out string values))
        {
            SetValues(values, component);
        }
        // The loop stops at MonoBehaviour. For types not derived from it, such as Camera, it walks
        // up to object and stops at null.
        for (Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
        {
            if (s_fields.TryGetValue(t.Name, out string spec))
            {
                // Each spec runs with this component as owner, the class's own spec first and then
                // its bases' specs. A base class's spec therefore fills the base's fields on the
                // same object.
                Build(go, component, spec);
            }
        }
        return component;
    }

    // Sets editor values ("field=value ...", field names without "m_") on whichever of the components has each field.
    static void SetValues(string values, params Component[] components)
    {
        // Tokens are split on single spaces, so no value can contain a space, and each token must
        // be field=value.
        foreach (string value in values.Split(' '))
        {
            string text = value.Split('=')[1];
            foreach (Component component in components)
            {
                // The field is looked up per component by its m_ name (public fields only).
                // Components lacking it are skipped, so one token can set the same field on
                // several components of one object.
                FieldInfo field = component.GetType().GetField("m_" + value.Split('=')[0]);
                // Enums parse by member name, for example UILevel=DEBUG or segmentItemType=SKILL.
                // Other types go through Convert.ChangeType, so 3 becomes an int and true a bool
                // for fields of those types.
                field?.SetValue(component, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, text) : Convert.ChangeType(text, field.FieldType));
            }
        }
    }

    // Whether the editor's serializer keeps a field of this type: not a generic element type, nor a class without [Serializable].
    static bool Serialized(Type type)
    {
        // An array or generic field is judged by its element, the first type argument. A List<int>
        // field is therefore kept and gets an empty list from Add, while a list of lists is not
        // kept and stays null.
        Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
        return !element.IsGenericType && (element.IsPrimitive || element.IsEnum || element == typeof(string) ||
            typeof(UnityEngine.Object).IsAssignableFrom(element) || element.IsSerializable);
    }

    // The assets the code loads through Resources.Load, made once: UI prefabs, materials and the audio mixer.
    static void RegisterResources()
    {
        // Materials/objects stands for the whole set. Once it loads, an earlier call has already
        // registered everything below, so a second scene build returns here.
        if (Resources.Load("Materials/objects") != null)
        {
            return;
        }
        // Only the mixer is checked on its own, so a mixer that is already registered is not
        // replaced.
        if (Resources.Load("AudioMixer/MasterMixer") == null)
        {
            Resources.Register("AudioMixer/MasterMixer", new AudioMixer { name = "MasterMixer" });
        }
        // Each material uses the shader of the same name found by Shader.Find, and takes that
        // name, so it is loaded as Materials/ plus its name.
        foreach (string material in new[] { "character_animated", "character_portrait", "objects", "walls", "floor", "floor_rooms", "floor_selection", "color_only", "rain", "skewed_font", "bubbles", "ui_color_replacement" })
        {
            Resources.Register("Materials/" + material, new Material(Shader.Find(material)) { name = material });
        }
        // Each entry carries !, so Build detaches the object to the root and passes it to
        // Engine.MakePrefab. There is no host and no owner, so no field is set and only class-wide
        // values apply, such as a segment's span. The specs name no keys, so this works while
        // s_shared is null.
        foreach (string prefab in s_uiPrefabs.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Registered under Prefabs/UI/ and the object's name, which here is the entry name,
            // for example Prefabs/UI/SegmentItemSmall.
            GameObject go = Build(null, null, prefab)[0];
            Resources.Register("Prefabs/UI/" + go.name, go);
        }
    }

    // Prefabs/UI/*: the segment, table and small widget prefabs, each with what the code that instantiates it looks up.
    const string s_uiPrefabs = "SegmentItemSmall!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text SegmentItemMedium!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text " +
        "SegmentItemLarge!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text SegmentItemPercentMedium!:Button+HoverTooltipDelay+SegmentItemPercentageController " +
        "SegmentItemPercentLarge!:Button+HoverTooltipDelay+SegmentItemPercentageController SegmentItemIconTextText!:Image+Button+SegmentItemIconTextTextIconController " +
        "CharacterSkillSegmentPanel!:Image+Button+HoverTooltipDelay+SkillLevelSegmentController " +
        "CharacterPortraitSegment!:Image+Button+HoverTooltipDelay|Icon:Image|Portrait:RawImage|Text:Text|Stars:GaugeIconsController " +
        "CharacterPortraitSegmentNurse!:Image+Button+HoverTooltipDelay|Icon:Image|Portrait:RawImage|Text:Text|Stars:GaugeIconsController " +
        "CharacterPortraitSegmentStarsLarge!:Image+Button+HoverTooltipDelay|Icon:Image|Portrait:RawImage|Text:Text|Stars:GaugeIconsController " +
        "CharacterPortraitSegmentStarsMedium!:Image+Button+HoverTooltipDelay|Icon:Image|Portrait:RawImage|Text:Text|Stars:GaugeIconsController " +
        "CharacterLevelSegmentPanelDoctor!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text|Stars:GaugeIconsController|Progress:GaugeController " +
        "CharacterLevelSegmentPanelNurse!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text|Stars:GaugeIconsController|Progress:GaugeController " +
        "CharacterLevelSegmentPanelLabSpecialist!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text|Stars:GaugeIconsController|Progress:GaugeController " +
        "CharacterLevelSegmentPanelJanitor!:Image+Button+HoverTooltipDelay|Icon:Image|Text:Text|Stars:GaugeIconsController|Progress:GaugeController " +
        "SegmentPanelHeading!:Image|Text:Text SegmentPanelWithSeparator!:SegmentController|Separator:Image SegmentPanelNoSeparator!:SegmentController " +
        "ObjectButtonNoText!:Image+Button|Icon:Image TableRowSeparator!:Image TableItemText!:Text TableItemIcon!:Image " +
        "TableItemIconText!|Icon:Image|Text:Text TableItemIconTextMedium!|Icon:Image|Text:Text TableItemButtonText!:IconButtonController|Text:Text " +
        "TableItemButtonPortrait!:Image+Button|Portrait:RawImage|Text:Text TableItemStars!:GaugeIconsController TableItemLevelDoctor!:GaugeIconsController " +
        "TableItemEmpty! IconSimpleSmall!:IconController TextSmallWhite!:Text";
}
