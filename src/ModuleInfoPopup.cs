/*
 * Fills a module details popup in one of two layouts, chosen by the expertModuleView setting. The
 * simple layout shows a localized name, description, category icon, five-dot ratings and colored
 * matchup grades; the expert layout shows one text block of raw numbers. Assigning the module
 * property or calling SetInfo drives everything: SetInfo hides both layouts, does its tutorial
 * bookkeeping and then fills exactly one of them. The tech-unlock price panel and its yes button
 * start hidden in Awake and appear only when a caller invokes ShowPriceMenu, SetPrice and
 * ShowButtons.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Popup;
using System.Collections.Generic;
using ShipBuilding.Modules;
using Utils;

/// <summary>
/// Module info popup.
/// </summary>
public class ModuleInfoPopup : Popup
{
    [SerializeField]
    GameObject m_expertContainer;

    [SerializeField]
    GameObject m_simpleContainer;

    [SerializeField]
    GameObject m_defenseContainer;

    [SerializeField]
    GameObject m_weaponContainer;

    [SerializeField]
    GameObject m_durabilityContainer;

    [SerializeField]
    GameObject m_damageContainer;

    [SerializeField]
    GameObject m_powerUseContainer;

    [SerializeField]
    GameObject m_powerGenContainer;

    [SerializeField]
    Text m_simpleModuleName;

    [SerializeField]
    Text m_simpleModuleDescription;

    [SerializeField]
    Text m_expertModuleName;

    [SerializeField]
    Text m_expertData;

    [SerializeField]
    Text m_defenseBallistic;

    [SerializeField]
    Text m_defenseMissile;

    [SerializeField]
    Text m_defenseEnergy;

    [SerializeField]
    Text m_weaponArmor;

    [SerializeField]
    Text m_weaponShield;

    /// <summary>
    /// Dot rows for the simple layout. SetSimpleInfo indexes 0 to 4 in each of these four lists, so
    /// each list needs at least five images.
    /// </summary>
    [SerializeField]
    List<Image> m_durabilityDots;

    [SerializeField]
    List<Image> m_damageDots;

    [SerializeField]
    List<Image> m_powerDots;

    [SerializeField]
    List<Image> m_powerGenDots;

    /// <summary>
    /// Colors that GetColor picks for the matchup grades. The field names differ from the grades
    /// they serve: Perfect uses m_bypassColor and Excellent uses m_strongColor.
    /// </summary>
    [SerializeField]
    Color m_bypassColor;

    [SerializeField]
    Color m_strongColor;

    [SerializeField]
    Color m_goodColor;

    [SerializeField]
    Color m_averageColor;

    [SerializeField]
    Color m_weakColor;

    [SerializeField]
    Color m_uselessColor;

    [SerializeField]
    Image m_simpleIcon;

    [SerializeField]
    Image m_expertIcon;

    [SerializeField]
    Image m_gradient;

    [SerializeField]
    Transform m_techUnlockContainer;

    [SerializeField]
    Button m_techYes;

    [SerializeField]
    Text m_techUnlockPrice;

    Module m_module;

    /// <summary>
    /// The gradient stays off until the first SetInfo call enables it.
    /// </summary>
    protected void Awake()
    {
        m_gradient.enabled = false;
        m_techUnlockContainer.gameObject.SetActive(false);
        m_techYes.gameObject.SetActive(false);
    }

    public void ShowPriceMenu()
    {
        m_techUnlockContainer.gameObject.SetActive(true);
    }

    public void SetPrice(long price)
    {
        // The price is passed as its plain decimal string to TextNumberDotDivider, and that output
        // becomes the label text.
        m_techUnlockPrice.text = TextNumberDotDivider.Convert(price.ToString());
    }

    /// <summary>
    /// Write-only: assigning a module immediately rebuilds the popup through SetInfo.
    /// </summary>
    public Module module
    {
        set
        {
            m_module = value;
            SetInfo(m_module);
        }
    }

    public Button techYes
    {
        get
        {
            return m_techYes;
        }
    }

    /// <summary>
    /// On every call, clears the tutorial's forced-tap flag and ends the drag-help scaling
    /// sequence. In the Build3 tutorial state it also hides the tutorial dialog, and all of this
    /// happens before any layout is filled.
    /// </summary>
    public void SetInfo(Module m)
    {
        FirstTimeFlow.Instance.data.forceModuleInfoTap = false;
        m_module = m;
        m_gradient.enabled = true;
        NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();
        if (FirstTimeFlow.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Build3)
        {
            FirstTimeFlow.Instance.HideDialog();
        }

        // Both layouts are hidden first, so switching the setting between calls never leaves the
        // other layout showing.
        m_expertContainer.SetActive(false);
        m_simpleContainer.SetActive(false);

        if (Settings.Instance.expertModuleView)
        {
            SetExpertInfo(m);
        }
        else
        {
            SetSimpleInfo(m);
        }
    }

    /// <summary>
    /// Each rating row is shown unless its stat is Off. Weapons get armor and shield grades, and
    /// every other category gets ballistic, missile and energy grades.
    /// </summary>
    void SetSimpleInfo(Module m)
    {
        m_simpleContainer.SetActive(true);
        m_simpleIcon.sprite = Data.ModuleDatabase.Instance.GetCategorySprite(m.category);
        m_simpleModuleName.text = Localizer.Instance.Convert(m.moduleName);
        m_simpleModuleDescription.text = Localizer.Instance.Convert(m.description);

        m_defenseContainer.SetActive(false);
        m_weaponContainer.SetActive(false);
        m_durabilityContainer.SetActive(m.durabilityStat != ModuleGeneralStats.Off);
        m_damageContainer.SetActive(m.damageStat != ModuleGeneralStats.Off);
        m_powerUseContainer.SetActive(m.powerUseStat != ModuleGeneralStats.Off);
        m_powerGenContainer.SetActive(m.powerGenStat != ModuleGeneralStats.Off);

        // Dot i stays white while i is at most the stat's integer value n, so dots 0 to n are lit:
        // a stat of 2 gives three white and two gray dots. Every dot is reset to white first,
        // otherwise grays from a previously shown module would remain.
        for (int i = 0; i < 5; i++)
        {
            m_damageDots[i].color = Color.white;
            m_durabilityDots[i].color = Color.white;
            m_powerDots[i].color = Color.white;
            m_powerGenDots[i].color = Color.white;
            if ((int)m.damageStat < i)
                m_damageDots[i].color = Color.gray;
            if ((int)m.durabilityStat < i)
                m_durabilityDots[i].color = Color.gray;
            if ((int)m.powerUseStat < i)
                m_powerDots[i].color = Color.gray;
            if ((int)m.powerGenStat < i)
                m_powerGenDots[i].color = Color.gray;
        }

        // Category is tested as a bit mask, so any category that shares a bit with Weapon takes
        // the weapon branch.
        if ((m.category & ModuleCategories.Weapon) > 0)
        {
            m_weaponContainer.SetActive(true);
            m_weaponArmor.text = m.weaponArmorStat.ToString();
            m_weaponArmor.color = GetColor(m.weaponArmorStat);
            m_weaponShield.text = m.weaponShieldStat.ToString();
            m_weaponShield.color = GetColor(m.weaponShieldStat);
        }
        else
        {
            m_defenseContainer.SetActive(true);
            m_defenseBallistic.text = m.defenseBallisticStat.ToString();
            m_defenseBallistic.color = GetColor(m.defenseBallisticStat);
            m_defenseMissile.text = m.defenseMissileStat.ToString();
            m_defenseMissile.color = GetColor(m.defenseMissileStat);
            m_defenseEnergy.text = m.defenseEnergyStat.ToString();
            m_defenseEnergy.color = GetColor(m.defenseEnergyStat);
        }
    }

    /// <summary>
    /// Maps a grade to its serialized color. Any value without its own case falls back to the weak
    /// color, the same as Weak.
    /// </summary>
    Color GetColor(ModuleStats moduleStats)
    {
        switch (moduleStats)
        {
            case ModuleStats.Average:
                return m_averageColor;
            case ModuleStats.Perfect:
                return m_bypassColor;
            case ModuleStats.Good:
                return m_goodColor;
            case ModuleStats.Excellent:
                return m_strongColor;
            case ModuleStats.Useless:
                return m_uselessColor;
            case ModuleStats.Weak:
                return m_weakColor;
            default:
                return m_weakColor;
        }
    }

    /// <summary>
    /// Builds one text block in this order: description, health, then armor, reflect, power use and
    /// mass only when positive, engine figures for Engine modules, category-specific lines, and an
    /// explosion note.
    /// </summary>
    void SetExpertInfo(Module m)
    {
        m_expertContainer.SetActive(true);
        m_expertIcon.sprite = Data.ModuleDatabase.Instance.GetCategorySprite(m.category);
        m_expertModuleName.text = Localizer.Instance.Convert(m.moduleName);
        string data = Localizer.Instance.Convert(m.description) + "\n\n";
        data += "Health: " + m.maxHealth + "\n";
        if (m.armor > 0f)
            data += "Armor: " + m.armor + "\n";

        if (m.reflect > 0f)
            data += "Reflect: " + Mathf.FloorToInt((1f - m.reflect) * 100f) + "%\n";

        if (m.powerUsage > 0f)
            data += "Power use: " + m.powerUsage + "\n";

        if (m.mass > 0f)
            data += "Mass: " + m.mass + "\n";
     
        // Engine lines are added by runtime type, independently of the category switch below.
        Engine engine = m as Engine;

        if (engine != null) {
            data += "Thrust power: " + engine.enginePower + "\n";
            // Turn speed is shown times ten, so 0.5 displays as 5.
            data += "Turn power:" + (engine.turnSpeed * 10f )+ "\n";
        }

        // The switch compares the whole category value, so only a category equal to a case gets
        // its lines; combined values reach default and add nothing.
        switch (m.category)
        {
            case ModuleCategories.Shield:
                // Relies on every Shield-category module being a ShieldModule.
                ShieldModule shield = m as ShieldModule;
                data += "Shield Radius: " + shield.radius + "\n";
                data += "Maximum Regenerate: " + shield.regen + "\n";
                data += "Regen Speed: " + shield.regenSpeed + "\n";
                data += "Shield Strength: " + shield.absorbAmount + "\n";
                break;
            case ModuleCategories.Support:
                break;
            case ModuleCategories.Ballistic:
            case ModuleCategories.Missile:
            case ModuleCategories.Energy:
                // Relies on Ballistic, Missile and Energy modules all being Gun instances. Missile
                // modules show missile count and per-missile damage, for example 4x10.
                Gun gun = m as Gun;

                if (m is Missile) {
                   data += "Damage: " + (m as Missile).missileCount + "x" + (m as Missile).damage + "\n";
                } else { 
                    data += "Damage: " + gun.damage + "\n";
                }
                // Burst rate counts the shots in one cycle of shots plus pause: attackSpeed 0.2,
                // burstFireCount 3 and burstDelay 0.4 give burstTime 1.0 and 3 shots / second.
                // Both branches floor the rate to one decimal.
                if (gun.fireMode == Gun.FireMode.Burst)
                {
                    float burstTime = gun.attackSpeed * gun.burstFireCount + gun.burstDelay;
                    float shotsPerBurst = gun.burstFireCount;

                    data += "Fire Rate: " + Mathf.Floor(shotsPerBurst / burstTime * 10f) / 10f + " shots / second\n";
                }
                else
                {
                    // Single-shot rate is 1 / attackSpeed: an attackSpeed of 0.3 gives 3.333,
                    // shown as 3.3.
                    data += "Fire Rate: " + Mathf.Floor(1f / gun.attackSpeed * 10f) / 10f + " shots / second\n";
                }
                // Shown as twice the stored fireCone, so 15 displays as 30°.
                data += "Fire Cone: " + (gun.fireCone * 2f) + "°\n";
                data += "Range: " + gun.range + "\n";

                if (m is Laser)
                    data += "Laser duration: " + (m as Laser).duration + "\n";
                else if (m is Missile)
                {
                    Missile missile = m as Missile;
                    data += "Explosion radius: " + missile.missileExplosionRadius + "\n";
                }
                break;
            case ModuleCategories.Engine:
                break;
            case ModuleCategories.Power:
                data += "Power generation:" + m.powerGeneration + "\n"; 
                break;
            case ModuleCategories.System:
                break;
            default:
                break;
        }

        // The explosion note needs both a positive radius and positive damage.
        if (m.explosionRadius > 0f && m.explosionDamage > 0f)
        {
            data += "Explodes when destroyed.\nExplosion Damage: " + m.explosionDamage + "\nExplosion Radius: " + m.explosionRadius + "\n";
        }
            
        m_expertData.text = data;
        m_expertContainer.SetActive(true);
    }

    /// <summary>
    /// Reveals the tech-unlock yes button hidden in Awake. This is separate from ShowPriceMenu,
    /// which only shows the panel.
    /// </summary>
    internal void ShowButtons()
    {
        m_techYes.gameObject.SetActive(true);
    }
}
