/*
 * Simulates a fire on one grid cell: each tick it takes oxygen from its own cell and then from the
 * 3x3 block around it. It emits carbon dioxide, carbon monoxide or both, depending on how much
 * oxygen it found, and spreads the heat over the neighbouring cells. The share of oxygen found
 * sets power, which drives the particle rate and decides when the fire goes out.
 */
using UnityEngine;
using UnityEngine.UI;
class GouHuo : SceneObject
{
    public float _huijin;
    public float _totalC;
    public float power;
    float _firing =0 ;//0-1
    public float _mass;
    /// <summary>
    /// 产热
    /// </summary>
    float Creliang = 2500;
    float CFireSpped = 3;//(千克/秒)

    public ParticleSystem fireps;
    private bool _infire = true;//需要门控制是否在燃烧

    float _totaleryanghuatan;
    /// <summary>
    /// Power below 0.1 drains _firing by the shortfall, and power of 0.1 or more refills it to 1.
    /// At steady zero power it loses 0.1 per tick, so it dies after about ten starved ticks and
    /// never relights.
    /// </summary>
    private void UpdatePowerState()
    {
        if (power < 0.1f)
        {
            _firing -= (0.1f - power);
        }
        else
        {
            _firing = 1;
        }
        if(_firing < 0)
        {
            _infire = false;
            var emission = fireps.emission;
            emission.rateOverTime = 0;
        }
    }

    public override int GetWidth() { return 1; }

    public override int GetHeight() { return 1; }

    public override float GetMass() { return _huijin + _totalC; }

    public override void UpdateWrap(float deltaTime)
    {
        if (!_infire)
            return;
        var grid = MainGame.Instance.Scene.GetGrid(_x, _y);
        //看周围还有没有充足的氧气
        //计算火焰的大小,取决于火焰的最大面积和实际消耗的氧气
        var maxCost = CFireSpped * deltaTime;
        //计算火焰萌动火焰的火苗
        var apower = CFireSpped * deltaTime;
        // Oxygen needed this tick: deltaTime 0.1 gives 0.3 fuel and 0.0096 oxygen.
        var needO2 = maxCost * 0.032f;
        var last = grid.RemoveGasMatter("氧气", needO2);
        if (last > 0)
        {
            // The returned value is used as the oxygen still missing, and each existing cell of
            // the 3x3 block, own cell included, is asked for that remainder until it reaches 0.
            for (int _offx = -1; _offx <= 1 && last != 0; _offx++)
            {
                for (int _offy = -1; _offy <= 1 && last != 0; _offy++)
                {
                    var g = MainGame.Instance.Scene.GetGrid(_x + _offx, _y + _offy);
                    if(g!= null)
                    {
                        last = g.RemoveGasMatter("氧气", last);
                    }
                }
            }
        }
        if (last == 0)//氧气充足
        {
            // Complete burning: 0.0096 oxygen yields 0.0132 carbon dioxide and 750 energy for 0.3
            // fuel.
            var props = needO2 * 4.4f / 3.2f;
            _totaleryanghuatan += props;
            grid.AddMatter(new Matter() { currentMatterState = Matter.MatterState.Gas, Mass = props, matterType = MatterTypeConfig.AllMatters["二氧化碳"],  Temperature = _temperature });
            AddEnegy(apower * Creliang);
        }
        else if (last < needO2 / 2)//氧气略有不足
        {
            //氧气按照化学方程式算
            var xiaohao = needO2 - last;
            //那么会有多少燃料燃烧
            var realf = 2 * apower - 2 * xiaohao/0.032f;
            // With 0.3 fuel and 0.002 oxygen missing, realf is 0.6 - 0.475 = 0.125 burned to
            // carbon monoxide at half heat, and other is 0.175 burned fully, giving 593.75 energy.
            var other = apower - realf;
            grid.AddMatter(new Matter() { currentMatterState = Matter.MatterState.Gas, Mass = realf*0.028f, matterType = MatterTypeConfig.AllMatters["一氧化碳"],  Temperature = _temperature });
            grid.AddMatter(new Matter() { currentMatterState = Matter.MatterState.Gas, Mass = other*0.044f, matterType = MatterTypeConfig.AllMatters["二氧化碳"],  Temperature = _temperature });
            AddEnegy(Creliang*0.5f* realf + Creliang * other);
        }
        else if(last > needO2/2)//氧气严重不足
        {
            var xiaohao = needO2 - last;
            // Only the oxygen obtained is used, each unit making two units of carbon monoxide at
            // half the heat.
            var usem = xiaohao / 0.032f;
            var yym = usem *2;
            grid.AddMatter(new Matter() { currentMatterState = Matter.MatterState.Gas, Mass = yym*0.028f, matterType = MatterTypeConfig.AllMatters["一氧化碳"],  Temperature = _temperature });
            AddEnegy(Creliang * 0.5f * yym);
        }
        // Share of the needed oxygen actually found: 1 when none was missing, 0 when none was
        // found.
        power = 1 - last / needO2;
        UpdateFireView();
        UpdatePowerState();
    }

    void UpdateFireView()
    {
        var emission = fireps.emission;
        emission.rateOverTime = 100 * power;
    }

    void AddEnegy(float energy)
    {
        //计算周围还有没有空间可以升温
        var leastSpace = 0;
        for (int _offx = -1; _offx <= 1; _offx++)
        {
            for (int _offy = -1; _offy <= 1; _offy++)
            {
                var g = MainGame.Instance.Scene.GetGrid(_x + _offx, _y + _offy);
                if(g != null)
                {
                    leastSpace++;
                }
            }
        }
        // Energy is split evenly over the cells of the 3x3 block that exist, so at a map edge each
        // cell gets a larger share.
        var perenegy = energy / leastSpace;
        for (int _offx = -1; _offx <= 1; _offx++)
        {
            for (int _offy = -1; _offy <= 1; _offy++)
            {
                var g = MainGame.Instance.Scene.GetGrid(_x + _offx, _y + _offy);
                if(g!= null)
                {
                    g.EnergyChange(perenegy);
                }
            }
        }
    }
}
