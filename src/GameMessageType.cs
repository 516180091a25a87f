/*
 * Message kinds for the game, mixing event announcements, breakdown reports and tutorial steps.
 * Values are implicit and follow declaration order, so new entries appended at the end keep the
 * existing numbers stable.
 */
using System;

[Serializable]
public enum GameMessageType
{
	MigrantsArrived,
	GoblinsAttacking,
	BreakdownAttackFriends,
	BreakdownRefusingWork,
	TutorialFood,
	TutorialHealing,
	TutorialScience,
	TutorialMigrants,
	TutorialCameraRotation,
	TutorialBuildConstruction,
	TutorialDeleteConstruction,
	TechnologyUnlocked,
	TutorialProfessions,
	TutorialLeftClickSelect,
	TutorialRightClickCommand,
	TutorialHelpMenu,
	TutorialEquipment,
	TutorialMovingFurniture,
	JoinForum,
	BugInfestation,
	BreakdownDestroyFurniture,
	BreakdownLazyDay,
	TraderArrived,
	LimpingBecauseOfBadSplintTreatment,
	SupportDevelopment
}
