-- The sample level: a logo and two strafing ships, held still at the start until the admin presses START.
import('Yargis', 'Yargis')
import('Yargis', 'Yargis.Components')
import('Yargis', 'XEL.GUI')

local function add(entity, name, strafe)
  entity.Name = name
  entity.Components:Add(WorldComponent())
  if strafe then entity.Components:Add(strafe) end
  Global.Level.Objects:Add(entity)
end

local function click(name)
  local control = ControlSelector.Parse('#' .. name):Get(Global.GUI.Screen)
  control.Events:Invoke('MouseLeftClick', control)
end

local function frames(count, title)
  for i = 1, count do
    MassiveLevel_SessionUpdate()
    Global.Game:Frame()
  end
  print(title)
  for _, name in ipairs({ 'Hawktail', 'Amukil' }) do
    local ship = Global.Objects:GetByName(name)
    print(string.format('  %-8s Y = %8.2f  StrafeLeft = %s', name,
      ship.Components[0].Location.Y, tostring(ship.Components[1].StrafeLeft)))
  end
end

add(Entity(), 'Yargis Logo')
local auto = AutoStrafeComponent()
auto.MaxY = 20
auto.IntensityOverage = 2
add(Ship(), 'Hawktail', auto)
local timed = TimedAutoStrafeComponent()
timed.StrafeTime = 0.5
add(Ship(), 'Amukil', timed)
Global.Objects:AddRange(Global.Level.Objects:CreateInstancesPreserveID())

MassiveLevel_Start()
frames(30, 'Before START (frozen):')
click('massive-admin-button')
click('start-button')
for second = 1, 4 do
  frames(30, string.format('%.1f s after START:', second / 2))
end
