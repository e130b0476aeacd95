<?xml version="1.0"?>
<ApplicationProfile ApplicationName="G Suite">
  <UsedChecks>
    <Check>CompatibleHardware</Check>
    <Check>DotNetFrameWork</Check>
  </UsedChecks>
  <CompatibleHardware FailWhen="OneFailed" FailureMessage="Not enough memory">
    <Hardware MinMemory="1024" />
  </CompatibleHardware>
  <DotNetFrameWork FailWhen="AllFailed" FailureMessage=".NET Framework 4.5 or later is needed">
    <FrameWork>
      <MinVersion Major="4" Minor="5" />
    </FrameWork>
  </DotNetFrameWork>
</ApplicationProfile>
