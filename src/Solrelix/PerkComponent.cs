/*
 * Gives an entity its set of perks, picked by role when the component is created, and reveals
 * hidden perks with optional notifications. Doctors below level 2 can draw a great-doctor set from
 * a shared counter on InsuranceManager, patients have every perk revealed at once, and entities
 * with no matching role get an empty set. The set itself is the persisted data.
 */
using GLib;

namespace Solrelix
{
    public class PerkComponent : Component
    {
        public PerkSet m_perkSet;

        /// <summary>
        /// The role checks only see components already attached to the parent, so EmployeeComponent
        /// and the behavior components must be added before this one.
        /// </summary>
        public PerkComponent(Entity parent) :
            base(parent)
        {
            // Create Perk DataSet for this entity.
            
            if (parent.GetComponent<EmployeeComponent>() != null)
            {
                if (parent.GetComponent<BehaviorDoctor>() != null)
                {
                    // Each great set uses up one reward, e.g. a count of 2 covers the next two
                    // qualifying doctors.
                    if (InsuranceManager.Instance.m_state.m_rewardedGreatInterns > 0 && parent.GetComponent<EmployeeComponent>().m_state.m_level < 2)
                    {
                        m_perkSet = PerkSet.CreateGreatDoctorPerkSet();
                        InsuranceManager.Instance.m_state.m_rewardedGreatInterns--;
                    }
                    else
                    {
                        m_perkSet = PerkSet.DEMO_CreateEmployeePerkSet(parent);
                    }

                }
                else
                {
                    m_perkSet = PerkSet.DEMO_CreateEmployeePerkSet(parent);
                }

            }
            else if (parent.GetComponent<BehaviorPatient>() != null)
            {
                m_perkSet = PerkSet.DEMO_CreatePatientPerkSet();
                // Patients start with all perks visible, without notifications.
                RevealAllPerks(false);
            }
            else
            {
                m_perkSet = new PerkSet();
            }
        }

        public PerkComponent(Entity parent, PerkSet perkSet) :
            base(parent)
        {
            m_perkSet = perkSet;
        }

        public override object GetPersistentData()
        {
            return m_perkSet;
        }

        public void RevealPerk(string perkDatabaseID, bool showNotifications)
        {
            // Notifies only when PerkSet.RevealPerk reports that a perk was revealed.
            if (m_perkSet.RevealPerk(perkDatabaseID))
            {
                if (showNotifications)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PERK_REVEALED",
                        StringTable.GetInstance().GetLocalizedText(perkDatabaseID));
                }
            }
        }

        public void RevealAllPerks(bool showNotifications)
        {
            Perk revealedPerk = m_perkSet.RevealFirstHiddenPerk();
            // Reveals one hidden perk per pass until RevealFirstHiddenPerk returns null.
            while (revealedPerk != null)
            {
                if (showNotifications)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PERK_REVEALED",
                        StringTable.GetInstance().GetLocalizedText(revealedPerk.m_perk.Entry));
                }

                revealedPerk = m_perkSet.RevealFirstHiddenPerk();
            }
        }

        public override void Update(float deltaTime)
        {
            
        }
    }
}
