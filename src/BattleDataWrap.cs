/*
 * Serializes battle records to and from a Packet in a fixed field order, with each Encode and its
 * matching Decode walking the same sequence. Every array goes on the wire as a short count
 * followed by its elements. A null array is written as count 0 and comes back from Decode as an
 * empty array, not null. BattleDataWrap and BossValidateWrap hold arrays of the other wraps and
 * call each element's own Encode or Decode, so the element bytes follow their count directly.
 * Because the wire order differs from the field declaration order, a field added to one method has
 * to be added at the same position in the other.
 */
using JallaTor.Net;

/// <summary>
/// 战斗伤害
/// </summary>
public class BattleDamageWrap : Wrapper
{
    /// <summary>
    /// Attribute ids and their values are kept as separate parallel arrays, each written with its
    /// own count, and nothing here checks that the two lengths match.
    /// </summary>
    public int[] attackAttrIds = null;
    public double[] attackValues = null;
    public int[] defenseAttrIds = null;
    public double[] defenseValues = null;
    /// <summary>
    /// These two ids are declared after the attribute arrays, yet Encode writes them first, ahead
    /// of every array.
    /// </summary>
    public int attackId;
    public int defenseId;
    public int[] attackBuffIds = null;
    public int[] attackBuffLevels = null;
    public int[] defenseBuffIds = null;
    public int[] defenseBuffLevels = null;
    /// <summary>
    /// Sits on the wire between defenseBuffLevels and randNum, not next to the ids.
    /// </summary>
    public double damage;
    public int[] randNum = null;
    public int skillId;
    public int skillLevel;
    /// <summary>
    /// Writes attackId and defenseId, then the eight attribute and buff arrays in attack/defense
    /// pairs, then damage, randNum, skillId and skillLevel; Decode below must read in exactly this
    /// order.
    /// </summary>
    public override void Encode(Packet pack)
    {
        pack.PutInt(attackId);
        pack.PutInt(defenseId);
        // A null array costs only the two-byte count; for example, attackAttrIds = {5, 9} writes
        // short 2, int 5, int 9, while null writes just short 0.
        if (attackAttrIds == null)
        {
            pack.PutShort(0);
        }
        else
        {
            // The length is cast to short, so an array must have at most 32767 elements for Decode
            // to rebuild it from the count.
            pack.PutShort((short)attackAttrIds.Length);
            for (int i = 0; i < attackAttrIds.Length; ++i)
            {
                pack.PutInt(attackAttrIds[i]);
            }
        }
        if (attackValues == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)attackValues.Length);
            for (int i = 0; i < attackValues.Length; ++i)
            {
                pack.PutDouble(attackValues[i]);
            }
        }

        if (defenseAttrIds == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)defenseAttrIds.Length);
            for (int i = 0; i < defenseAttrIds.Length; ++i)
            {
                pack.PutInt(defenseAttrIds[i]);
            }
        }
        if (defenseValues == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)defenseValues.Length);
            for (int i = 0; i < defenseValues.Length; ++i)
            {
                pack.PutDouble(defenseValues[i]);
            }
        }

        if (attackBuffIds == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)attackBuffIds.Length);
            for (int i = 0; i < attackBuffIds.Length; ++i)
            {
                pack.PutInt(attackBuffIds[i]);
            }
        }
        if (attackBuffLevels == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)attackBuffLevels.Length);
            for (int i = 0; i < attackBuffLevels.Length; ++i)
            {
                pack.PutInt(attackBuffLevels[i]);
            }
        }

        if (defenseBuffIds == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)defenseBuffIds.Length);
            for (int i = 0; i < defenseBuffIds.Length; ++i)
            {
                pack.PutInt(defenseBuffIds[i]);
            }
        }
        if (defenseBuffLevels == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)defenseBuffLevels.Length);
            for (int i = 0; i < defenseBuffLevels.Length; ++i)
            {
                pack.PutInt(defenseBuffLevels[i]);
            }
        }
        // A single double, with no count before it, so Decode takes it by position right after the
        // last buff level array.
        pack.PutDouble(damage);

        if (randNum == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)randNum.Length);
            for (int i = 0; i < randNum.Length; ++i)
            {
                pack.PutInt(randNum[i]);
            }
        }
        // Skill id and level close the record, so the next wrap in a batch starts immediately
        // after them.
        pack.PutInt(skillId);
        pack.PutInt(skillLevel);
    }

    /// <summary>
    /// Nothing on the wire marks field boundaries, so reading one field with the wrong width shifts
    /// every later field. Each array is freshly allocated here, which replaces any earlier contents
    /// and turns an encoded null into an empty array.
    /// </summary>
    public override void Decode(Packet pack)
    {
        attackId = pack.GetInt();
        defenseId = pack.GetInt();
        // The count read here becomes the array length directly, and a count of 0 yields an empty
        // array with no element reads.
        attackAttrIds = new int[pack.GetShort()];
        for (int i = 0; i < attackAttrIds.Length; ++i)
        {
            attackAttrIds[i] = pack.GetInt();
        }
        attackValues = new double[pack.GetShort()];
        for (int i = 0; i < attackValues.Length; ++i)
        {
            attackValues[i] = pack.GetDouble();
        }

        defenseAttrIds = new int[pack.GetShort()];
        for (int i = 0; i < defenseAttrIds.Length; ++i)
        {
            defenseAttrIds[i] = pack.GetInt();
        }
        defenseValues = new double[pack.GetShort()];
        for (int i = 0; i < defenseValues.Length; ++i)
        {
            defenseValues[i] = pack.GetDouble();
        }


        attackBuffIds = new int[pack.GetShort()];
        for (int i = 0; i < attackBuffIds.Length; ++i)
        {
            attackBuffIds[i] = pack.GetInt();
        }
        attackBuffLevels = new int[pack.GetShort()];
        for (int i = 0; i < attackBuffLevels.Length; ++i)
        {
            attackBuffLevels[i] = pack.GetInt();
        }

        defenseBuffIds = new int[pack.GetShort()];
        for (int i = 0; i < defenseBuffIds.Length; ++i)
        {
            defenseBuffIds[i] = pack.GetInt();
        }
        defenseBuffLevels = new int[pack.GetShort()];
        for (int i = 0; i < defenseBuffLevels.Length; ++i)
        {
            defenseBuffLevels[i] = pack.GetInt();
        }


        // Read between the buff arrays and randNum, mirroring where Encode places it.
        damage = pack.GetDouble();
        randNum = new int[pack.GetShort()];
        for (int i = 0; i < randNum.Length; ++i)
        {
            randNum[i] = pack.GetInt();
        }
        skillId = pack.GetInt();
        skillLevel = pack.GetInt();
    }
}



/// <summary>
/// 战斗数据
/// </summary>
public class BattleSkillWrap : Wrapper
{
    /// <summary>
    /// Declaration order here differs from the wire order, which is heroId, battleTime,
    /// totalDamage, skillIds, skillTimes.
    /// </summary>
    public int heroId;

    /// <summary>
    /// Parallel to skillTimes, but each array is written with its own count and the two lengths are
    /// not compared.
    /// </summary>
    public int[] skillIds = null;

    public int[] skillTimes = null;

    public double battleTime;

    public double totalDamage;

    public override void Encode(Packet pack)
    {
        pack.PutInt(heroId);
        // Both doubles are written before either array, so Decode reads them right after heroId.
        pack.PutDouble(battleTime);
        pack.PutDouble(totalDamage);

        if (skillIds == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)skillIds.Length);
            for (int i = 0; i < skillIds.Length; ++i)
            {
                pack.PutInt(skillIds[i]);
            }
        }
        if (skillTimes == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)skillTimes.Length);
            for (int i = 0; i < skillTimes.Length; ++i)
            {
                pack.PutInt(skillTimes[i]);
            }
        }
    }

    public override void Decode(Packet pack)
    {
        heroId = pack.GetInt();
        battleTime = pack.GetDouble();
        totalDamage = pack.GetDouble();

        // An empty or null skillIds array on the sending side comes back as int[0] here.
        skillIds = new int[pack.GetShort()];
        for (int i = 0; i < skillIds.Length; ++i)
        {
            skillIds[i] = pack.GetInt();
        }

        skillTimes = new int[pack.GetShort()];
        for (int i = 0; i < skillTimes.Length; ++i)
        {
            skillTimes[i] = pack.GetInt();
        }
    }
}



/// <summary>
/// 战斗数据
/// </summary>
public class BattleDataWrap : Wrapper
{
    /// <summary>
    /// Both arrays start null and are encoded as count 0 until assigned.
    /// </summary>
    public BattleSkillWrap[] skillData = null;
    public BattleDamageWrap[] battleData = null;

    public override void Encode(Packet pack)
    {
        if (skillData == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)skillData.Length);
            for (int i = 0; i < skillData.Length; ++i)
            {
                // Each element writes its fields right after the count, with no per-element size,
                // so Decode can only find element boundaries by decoding each one in full.
                skillData[i].Encode(pack);
            }
        }
        if (battleData == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)battleData.Length);
            for (int i = 0; i < battleData.Length; ++i)
            {
                battleData[i].Encode(pack);
            }
        }
    }

    public override void Decode(Packet pack)
    {
        // A new BattleSkillWrap is constructed for each element and fills itself from the packet,
        // so element i consumes exactly the bytes its Encode produced.
        skillData = new BattleSkillWrap[pack.GetShort()];
        for (int i = 0; i < skillData.Length; ++i)
        {
            BattleSkillWrap data = new BattleSkillWrap();
            data.Decode(pack);
            skillData[i] = data;
        }

        // Battle damage entries are read only after every skill entry, matching the order Encode
        // writes them.
        battleData = new BattleDamageWrap[pack.GetShort()];
        for (int i = 0; i < battleData.Length; ++i)
        {
            BattleDamageWrap data = new BattleDamageWrap();
            data.Decode(pack);
            battleData[i] = data;
        }
    }
}


/// <summary>
/// 用于记录英雄在战斗中的主要伤害数据
/// </summary>
public class BossBattleDataWrap : Wrapper
{
    public int heroId;
    /// <summary>
    /// Both arrays start as empty arrays rather than null, so a fresh instance encodes two counts
    /// of 0; the null checks in Encode still cover fields later set to null.
    /// </summary>
    public int[] skillIds = new int[0];
    public int[] skillUseNums = new int[0];
    /// <summary>
    /// Written with PutLong and read with GetLong, so it is a 64-bit value on the wire, unlike the
    /// 32-bit loseHp that follows.
    /// </summary>
    public long liveTime;
    public int loseHp;

    public override void Encode(Packet pack)
    {
        pack.PutInt(heroId);
        if (skillIds == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)skillIds.Length);
            for (int i = 0; i < skillIds.Length; ++i)
            {
                pack.PutInt(skillIds[i]);
            }
        }
        if (skillUseNums == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)skillUseNums.Length);
            for (int i = 0; i < skillUseNums.Length; ++i)
            {
                pack.PutInt(skillUseNums[i]);
            }
        }
        // liveTime and loseHp come after both arrays, so Decode has to consume every skill id and
        // use count before reaching them.
        pack.PutLong(liveTime);
        pack.PutInt(loseHp);
    }

    public override void Decode(Packet pack)
    {
        heroId = pack.GetInt();
        skillIds = new int[pack.GetShort()];
        for (int i = 0; i < skillIds.Length; ++i)
        {
            skillIds[i] = pack.GetInt();
        }
        skillUseNums = new int[pack.GetShort()];
        for (int i = 0; i < skillUseNums.Length; ++i)
        {
            skillUseNums[i] = pack.GetInt();
        }
        liveTime = pack.GetLong();
        loseHp = pack.GetInt();
    }
}


/// <summary>
/// 战斗数据
/// </summary>
public class BossValidateWrap : Wrapper
{
    /// <summary>
    /// Starts as an empty array, so encoding a new instance writes just a count of 0.
    /// </summary>
    public BossBattleDataWrap[] data = new BossBattleDataWrap[0];

    public override void Encode(Packet pack)
    {
        if (data == null)
        {
            pack.PutShort(0);
        }
        else
        {
            pack.PutShort((short)data.Length);
            for (int i = 0; i < data.Length; ++i)
            {
                // Each BossBattleDataWrap writes heroId, its two counted arrays, liveTime and
                // loseHp back to back, with nothing separating one hero from the next.
                data[i].Encode(pack);
            }
        }
    }

    public override void Decode(Packet pack)
    {
        // One BossBattleDataWrap is created and decoded per counted entry, in the order they were
        // encoded.
        data = new BossBattleDataWrap[pack.GetShort()];
        for (int i = 0; i < data.Length; ++i)
        {
            BossBattleDataWrap bossData = new BossBattleDataWrap();
            bossData.Decode(pack);
            data[i] = bossData;
        }
    }
}
